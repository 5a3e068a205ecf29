/*
 * Exposes node access on one MyCamera handle, which may be a camera device or a frame grabber
 * interface, through IParameters. The value getters and setters pass the node name straight to the
 * matching SDK call and return its status code unchanged. The XML node methods let a caller walk
 * the feature tree: fetch the root, list a node's children, query its interface type and access
 * mode, then read the feature struct that matches.
 */
using System;
using Cognex.VisionPro;
using MvCamCtrl.NET;
using System.Runtime.InteropServices;

namespace MvCameraAcqTool
{
    class ParametersImpl : IParameters
    {
        MyCamera Camera;
        /// <summary>
        /// Holds the owner's handle, so every call acts on whatever device or interface that handle
        /// has open.
        /// </summary>
        public ParametersImpl( MyCamera myCamera)
        {
            if(null == myCamera)
            {
                return;
            }
            Camera = myCamera;
        }





        /// <summary>
        /// Getters fill the caller's struct through ref; the int result is the SDK status, and
        /// MV_OK is the only code that marks the struct as filled.
        /// </summary>
        public int GetIntValue(string strKey, ref MyCamera.MVCC_INTVALUE_EX pstValue)
        {
            return Camera.MV_CC_GetIntValueEx_NET(strKey, ref pstValue);
        }

        /// <summary>
        /// Integer values go through the Ex call, which takes a long.
        /// </summary>
        public int SetIntValue(string strKey, long nValue)
        {
            return Camera.MV_CC_SetIntValueEx_NET(strKey, nValue);
        }

        public int GetEnumValue(string strKey, ref MyCamera.MVCC_ENUMVALUE pstValue)
        {
            return Camera.MV_CC_GetEnumValue_NET(strKey, ref pstValue);
        }

        public int SetEnumValue(string strKey, uint nValue)
        {
            return Camera.MV_CC_SetEnumValue_NET(strKey, nValue);
        }

        public int GetEnumEntrySymbolic(string strKey, ref MyCamera.MVCC_ENUMENTRY pstEnumEntry)
        {
            return Camera.MV_CC_GetEnumEntrySymbolic_NET(strKey, ref pstEnumEntry);
        }

        /// <summary>
        /// Sets an enumeration by its symbolic entry name rather than by the numeric value that
        /// SetEnumValue takes.
        /// </summary>
        public int SetEnumValueByString(string strKey, string sValue)
        {
            return Camera.MV_CC_SetEnumValueByString_NET(strKey, sValue);
        }

        public int GetFloatValue(string strKey, ref MyCamera.MVCC_FLOATVALUE pstValue)
        {
            return Camera.MV_CC_GetFloatValue_NET(strKey, ref pstValue);
        }

        public int SetFloatValue(string strKey, float fValue)
        {
            return Camera.MV_CC_SetFloatValue_NET(strKey, fValue);
        }

        public int GetBoolValue(string strKey, ref bool pbValue)
        {
            return Camera.MV_CC_GetBoolValue_NET(strKey, ref pbValue);
        }

        public int SetBoolValue(string strKey, bool bValue)
        {
            return Camera.MV_CC_SetBoolValue_NET(strKey, bValue);
        }

        public int GetStringValue(string strKey, ref MyCamera.MVCC_STRINGVALUE pstValue)
        {
            return Camera.MV_CC_GetStringValue_NET(strKey, ref pstValue);
        }

        public int SetStringValue(string strKey, string strValue)
        {
            return Camera.MV_CC_SetStringValue_NET(strKey, strValue);
        }

        /// <summary>
        /// Executes a command node, so no value is passed.
        /// </summary>
        public int SetCommandValue(string strKey)
        {
            return Camera.MV_CC_SetCommandValue_NET(strKey);
        }

        public int MV_CC_InvalidateNodes_NET()
        {
            return Camera.MV_CC_InvalidateNodes_NET();
        }
        /// <summary>
        /// The explicit interface members below are reachable only through an IParameters
        /// reference.
        /// </summary>
        int IParameters.GetRootNode(ref MyCamera.MV_XML_NODE_FEATURE node)
        {
            return Camera.MV_XML_GetRootNode_NET(ref node);
        }

        /// <summary>
        /// The SDK writes the child list into an unmanaged buffer sized for MV_XML_NODES_LIST,
        /// which is copied into nodeList and freed before returning. The copy happens whatever nRet
        /// is, so only nRet equal to MV_OK marks nodeList as filled by the SDK.
        /// </summary>
        int IParameters.GetChildren(ref MyCamera.MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_NODES_LIST nodeList)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MyCamera.MV_XML_NODES_LIST)));
            int nRet = Camera.MV_XML_GetChildren_NET(ref node, ptr);
            nodeList = (MyCamera.MV_XML_NODES_LIST)Marshal.PtrToStructure(ptr, typeof(MyCamera.MV_XML_NODES_LIST));
            Marshal.FreeHGlobal(ptr);
            return nRet;
        }

        /// <summary>
        /// The buffer is sized from the feature struct itself and read back as the same type. The
        /// five overloads share one native call and differ only in that type, so the chosen
        /// overload must match the node's kind.
        /// </summary>
        int IParameters.GetNodeFeature(ref MyCamera.MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_FEATURE_Integer feature)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(feature));
            int nRet = Camera.MV_XML_GetNodeFeature_NET(ref node, ptr );
            feature = Marshal.PtrToStructure<MyCamera.MV_XML_FEATURE_Integer>(ptr);
            Marshal.FreeHGlobal(ptr);
            return nRet;
        }

        /// <summary>
        /// Same allocate, fill, copy and free steps as the integer overload, read back as a float
        /// feature.
        /// </summary>
        int IParameters.GetNodeFeature(ref MyCamera.MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_FEATURE_Float feature)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(feature));
            int nRet = Camera.MV_XML_GetNodeFeature_NET(ref node, ptr);
            feature = Marshal.PtrToStructure<MyCamera.MV_XML_FEATURE_Float>(ptr);
            Marshal.FreeHGlobal(ptr);
            return nRet;
        }

        int IParameters.GetNodeFeature(ref MyCamera.MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_FEATURE_String feature)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(feature));
            int nRet = Camera.MV_XML_GetNodeFeature_NET(ref node, ptr);
            feature = Marshal.PtrToStructure<MyCamera.MV_XML_FEATURE_String>(ptr);
            Marshal.FreeHGlobal(ptr);
            return nRet;
        }

        int IParameters.GetNodeFeature(ref MyCamera.MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_FEATURE_Enumeration feature)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(feature));
            int nRet = Camera.MV_XML_GetNodeFeature_NET(ref node, ptr);
            feature = Marshal.PtrToStructure<MyCamera.MV_XML_FEATURE_Enumeration>(ptr);
            Marshal.FreeHGlobal(ptr);
            return nRet;
        }

        /// <summary>
        /// Same steps once more, read back as a command feature.
        /// </summary>
        int IParameters.GetNodeFeature(ref MyCamera.MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_FEATURE_Command feature)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(feature));
            int nRet = Camera.MV_XML_GetNodeFeature_NET(ref node, ptr);
            feature = Marshal.PtrToStructure<MyCamera.MV_XML_FEATURE_Command>(ptr);
            Marshal.FreeHGlobal(ptr);
            return nRet;
        }

        /// <summary>
        /// Takes a node name rather than a node struct, so it works without walking the tree first.
        /// </summary>
        int IParameters.GetNodeInterfaceType(string name, ref MyCamera.MV_XML_InterfaceType nodeType)
        {
            return Camera.MV_XML_GetNodeInterfaceType_NET(name, ref nodeType);
        }

        /// <summary>
        /// Also looks the node up by name, and fills the mode through ref with the SDK status
        /// returned unchanged.
        /// </summary>
        int IParameters.GetNodeAccessMode(string nodeName, ref MyCamera.MV_XML_AccessMode nodeAccessMode)
        {
            return Camera.MV_XML_GetNodeAccessMode_NET(nodeName, ref nodeAccessMode);
        }


    }
}

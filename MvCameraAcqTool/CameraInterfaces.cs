/*
 * Declares the contracts the tool uses to reach a camera. ICamera exposes device information, the
 * grabbing state and two IParameters sets, one for the camera itself and one reached through its
 * frame grabber. IParameters covers typed get and set calls keyed by feature name, plus a walk of
 * the feature tree from a root node through its children. Each method returns an int status that
 * callers compare with MyCamera.MV_OK.
 */
using System.Windows.Forms;
using MvCamCtrl.NET;
using static MvCamCtrl.NET.MyCamera;

namespace MvCameraAcqTool
{
    public interface IParameters
    {
        int GetIntValue(string strKey, ref MyCamera.MVCC_INTVALUE_EX pstValue);
        int SetIntValue(string strKey, long nValue);
        int GetEnumValue(string strKey, ref MyCamera.MVCC_ENUMVALUE pstValue);
        int SetEnumValue(string strKey, uint nValue);
        int GetEnumEntrySymbolic(string strKey, ref MyCamera.MVCC_ENUMENTRY pstEnumEntry);
        int SetEnumValueByString(string strKey, string sValue);
        int GetFloatValue(string strKey, ref MyCamera.MVCC_FLOATVALUE pstValue);
        int SetFloatValue(string strKey, float fValue);
        int GetBoolValue(string strKey, ref bool pbValue);
        int SetBoolValue(string strKey, bool bValue);
        int GetStringValue(string strKey, ref MyCamera.MVCC_STRINGVALUE pstValue);
        int SetStringValue(string strKey, string strValue);
        int SetCommandValue(string strKey);

        /// <summary>
        /// The tree is walked by calling GetRootNode, then GetChildren on the root and again on
        /// each child that is a category.
        /// </summary>
        int GetRootNode(ref MV_XML_NODE_FEATURE node);
        int GetChildren(ref MV_XML_NODE_FEATURE node, ref MV_XML_NODES_LIST nodeList);

        int GetNodeFeature(ref MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_FEATURE_Integer feature);

        int GetNodeFeature(ref MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_FEATURE_Float feature);
        int GetNodeFeature(ref MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_FEATURE_String feature);

        int GetNodeFeature(ref MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_FEATURE_Enumeration feature);
        int GetNodeFeature(ref MV_XML_NODE_FEATURE node, ref MyCamera.MV_XML_FEATURE_Command feature);
        /// <summary>
        /// Reports a node's interface type by name. Callers use it to pick an editor control or to
        /// decide whether to recurse into a category.
        /// </summary>
        int GetNodeInterfaceType(string nodeName, ref MyCamera.MV_XML_InterfaceType nodeType);
        int GetNodeAccessMode(string nodeName, ref MyCamera.MV_XML_AccessMode nodeAccessMode);

    }

    public interface ICamera
    {
        MV_CC_DEVICE_INFO GetDeviceInfo();
        IParameters Parameters { get; }
        IFrameGrabber FrameGrabber { get; }
        bool IsGrabbing { get; }

    }

    public interface IFrameGrabber
    {
        IParameters Parameters { get; }
    }

}

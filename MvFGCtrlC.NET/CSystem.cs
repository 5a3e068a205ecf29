/*
 * Entry point to the native library with no handle of its own: reads the SDK version string,
 * refreshes and enumerates interfaces, opens an interface by index, access mode, configuration
 * file or ID into a CInterface wrapper, releases transport-layer resources, and exposes the native
 * allocator as static methods. The opened CInterface then leads to devices and streams through
 * CInterface.OpenDevice and CDevice.OpenStream.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MvFGCtrlC.NET
{
    public class CSystem 
    {
        public string GetSDKVersion()
        {
            // The returned pointer belongs to the native library. Only a copy of its bytes up to
            // the terminating NUL is read here, and the pointer is never freed.
            IntPtr ptrString = CMVFGRefC.MV_FG_GetSDKVersion();
            // Counts bytes up to the NUL: for the bytes 0x41 0x42 0x00 the loop stops at offset 2,
            // so nLength is 2 and two bytes are copied.
            int nLength = 0;
            while (0 != Marshal.ReadByte(ptrString, nLength))
            {
                nLength++;
            }
            byte[] bString = new byte[nLength];
            Marshal.Copy(ptrString, bString, 0, nLength);
            // Decoding as UTF-8 keeps ASCII text unchanged; a pointer whose first byte is NUL
            // yields an empty string.
            return Encoding.UTF8.GetString(bString);
        }

        public Int32 UpdateInterfaceList(uint nTLayerType, ref bool bChanged)
        {
            return CMVFGRefC.MV_FG_UpdateInterfaceList(nTLayerType, ref bChanged);
        }

        public Int32 GetNumInterfaces(ref uint nNumIfaces)
        {
            return CMVFGRefC.MV_FG_GetNumInterfaces(ref nNumIfaces);
        }

        public Int32 GetInterfaceInfo(uint nIndex, ref MV_FG_INTERFACE_INFO stIfaceInfo)
        {
            return CMVFGRefC.MV_FG_GetInterfaceInfo(nIndex, ref stIfaceInfo);
        }

        /// <summary>
        /// All four OpenInterface variants follow one pattern: a nonzero native code leaves the out
        /// parameter null and is returned, otherwise the handle is wrapped in a CInterface, whose
        /// finalizer closes it if CloseInterface was not called.
        /// </summary>
        public Int32 OpenInterface(uint nIndex, out CInterface cInterface)
        {
            Int32 nRet = CErrorCode.MV_FG_SUCCESS;
            IntPtr ptrHandle = new IntPtr();
            nRet = CMVFGRefC.MV_FG_OpenInterface(nIndex, ref ptrHandle);
            if (nRet != CErrorCode.MV_FG_SUCCESS)
            {
                cInterface = null;
                return nRet;
            }

            cInterface = new CInterface(ptrHandle);
            
            if (cInterface == null)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }

            return nRet;
        }
        
        /// <summary>
        /// nAccess is passed unchanged to MV_FG_OpenInterfaceEx.
        /// </summary>
        public Int32 OpenInterface(uint nIndex, Int32 nAccess, out CInterface cInterface)
        {
            Int32 nRet = CErrorCode.MV_FG_SUCCESS;
            IntPtr ptrHandle = new IntPtr();
            nRet = CMVFGRefC.MV_FG_OpenInterfaceEx(nIndex, nAccess, ref ptrHandle);
            if (nRet != CErrorCode.MV_FG_SUCCESS)
            {
                cInterface = null;
                return nRet;
            }

            cInterface = new CInterface(ptrHandle);

            if (cInterface == null)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }

            return nRet;
        }

        /// <summary>
        /// strConfigFile goes unchanged to MV_FG_OpenInterfaceWithConfig together with the index.
        /// </summary>
        public Int32 OpenInterface(uint nIndex, String strConfigFile, out CInterface cInterface)
        {
            Int32 nRet = CErrorCode.MV_FG_SUCCESS;
            IntPtr ptrHandle = new IntPtr();
            nRet = CMVFGRefC.MV_FG_OpenInterfaceWithConfig(nIndex, strConfigFile, ref ptrHandle);
            if (nRet != CErrorCode.MV_FG_SUCCESS)
            {
                cInterface = null;
                return nRet;
            }

            cInterface = new CInterface(ptrHandle);

            if (cInterface == null)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }

            return nRet;
        }

        /// <summary>
        /// Selects the interface by ID string rather than index, with the same access argument as
        /// the second overload.
        /// </summary>
        public Int32 OpenInterfaceByID(string strInterfaceID, Int32 nAccess, out CInterface cInterface)
        {
            Int32 nRet = CErrorCode.MV_FG_SUCCESS;
            IntPtr ptrHandle = new IntPtr();
            nRet = CMVFGRefC.MV_FG_OpenInterfaceByID(strInterfaceID, nAccess, ref ptrHandle);
            if (nRet != CErrorCode.MV_FG_SUCCESS)
            {
                cInterface = null;
                return nRet;
            }

            cInterface = new CInterface(ptrHandle);

            if (cInterface == null)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }

            return nRet;
        }

        public Int32 ReleaseTLayerResource(uint nTLayer)
        {
            return CMVFGRefC.MV_FG_ReleaseTLayerResource(nTLayer);
        }

        /// <summary>
        /// Static, like MV_MEM_Free, so no CSystem instance is needed; size and alignment pass
        /// straight to the native allocator.
        /// </summary>
        public static IntPtr MV_MEM_Alloc(uint nSize, uint nAlign)
        {
            return CMVFGRefC.MV_MEM_Alloc(nSize, nAlign);
        }

        public static void MV_MEM_Free(IntPtr ptrBuffer)
        {
             CMVFGRefC.MV_MEM_Free(ptrBuffer);
        }
    }
}

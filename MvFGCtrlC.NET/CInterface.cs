/*
 * Owns a native interface handle: lists its devices, opens them as CDevice wrappers, and closes
 * the interface either explicitly or from the finalizer.
 */
using System;

namespace MvFGCtrlC.NET
{
    public class CInterface
    {
        private IntPtr _ptrHandle = System.IntPtr.Zero;

        public CInterface(IntPtr ptrHandle)
        {
            _ptrHandle = ptrHandle;
        }

        /// <summary>
        /// Runs at garbage collection and closes whatever handle is still held; after a successful
        /// CloseInterface that handle is IntPtr.Zero.
        /// </summary>
        ~CInterface()
        {
            CMVFGRefC.MV_FG_CloseInterface(_ptrHandle);
            _ptrHandle = System.IntPtr.Zero;
        }

        public IntPtr GetHandle()
        {
            return _ptrHandle;
        }

        public Int32 CloseInterface()
        {
            Int32 nRet = CMVFGRefC.MV_FG_CloseInterface(_ptrHandle);
            // The handle is cleared only on success, so after a failed close it remains available
            // for another attempt and for the finalizer.
            if (nRet == CErrorCode.MV_FG_SUCCESS)
            {
                _ptrHandle = System.IntPtr.Zero;
            }
            return nRet;
        }

        public Int32 UpdateDeviceList(ref bool bChanged)
        {
            return CMVFGRefC.MV_FG_UpdateDeviceList(_ptrHandle, ref bChanged);
        }

        public Int32 GetNumDevices(ref uint nNumDevices)
        {
            return CMVFGRefC.MV_FG_GetNumDevices(_ptrHandle, ref nNumDevices);
        }

        public Int32 GetDeviceInfo(uint nIndex, ref MV_FG_DEVICE_INFO stDevInfo)
        {
            return CMVFGRefC.MV_FG_GetDeviceInfo(_ptrHandle, nIndex, ref stDevInfo);
        }

        /// <summary>
        /// Opens by position in the device list; on failure the out parameter is null and the
        /// native code is returned, on success the new handle is wrapped in a CDevice, which has no
        /// finalizer and must be closed with CloseDevice.
        /// </summary>
        public Int32 OpenDevice(uint nIndex, out CDevice cDevice)
        {
            Int32 nRet = CErrorCode.MV_FG_SUCCESS;
            IntPtr ptrHandle = System.IntPtr.Zero;
            nRet = CMVFGRefC.MV_FG_OpenDevice(_ptrHandle, nIndex, ref ptrHandle);
            if (nRet != CErrorCode.MV_FG_SUCCESS)
            {
                cDevice = null;
                return nRet;
            }

            cDevice = new CDevice(ptrHandle);

            if (cDevice == null)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }

            return nRet;
        }

        /// <summary>
        /// Same flow as OpenDevice, but the device is chosen by its ID string.
        /// </summary>
        public Int32 OpenDeviceByID(string strDeviceID, out CDevice cDevice)
        {
            Int32 nRet = CErrorCode.MV_FG_SUCCESS;
            IntPtr ptrHandle = System.IntPtr.Zero;
            nRet = CMVFGRefC.MV_FG_OpenDeviceByID(_ptrHandle, strDeviceID, ref ptrHandle);
            if (nRet != CErrorCode.MV_FG_SUCCESS)
            {
                cDevice = null;
                return nRet;
            }

            cDevice = new CDevice(ptrHandle);

            if (cDevice == null)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }

            return nRet;
        }
    }
}

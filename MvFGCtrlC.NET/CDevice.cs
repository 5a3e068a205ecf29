/*
 * Wraps a native device handle and uses it to close the device, count its streams and open a
 * stream as a CStream.
 */
using System;

namespace MvFGCtrlC.NET
{
    public class CDevice
    {
        protected IntPtr _ptrDevice = IntPtr.Zero;

        public CDevice(IntPtr ptrDevcie)
        {
            _ptrDevice = ptrDevcie;
        }

        public IntPtr GetHandle()
        {
            return _ptrDevice;
        }

        public Int32 CloseDevice()
        {
            // Leaves _ptrDevice unchanged, so GetHandle still returns the handle after closing;
            // this class has no finalizer, so only this call closes the device.
            return CMVFGRefC.MV_FG_CloseDevice(_ptrDevice);
        }

        public Int32 GetNumStreams(ref uint nNumStreams)
        {
            return CMVFGRefC.MV_FG_GetNumStreams(_ptrDevice, ref nNumStreams);
        }

        public Int32 OpenStream(uint nIndex, out CStream cStream)
        {
            Int32 nRet = CErrorCode.MV_FG_SUCCESS;
            IntPtr ptrHandle = IntPtr.Zero;
            // On failure cStream is null and the native code is returned as is; on success the new
            // handle is wrapped.
            nRet = CMVFGRefC.MV_FG_OpenStream(_ptrDevice, nIndex, ref ptrHandle);
            if (nRet != CErrorCode.MV_FG_SUCCESS)
            {
                cStream = null;
                return nRet;
            }

            cStream = new CStream(ptrHandle);

            if (cStream == null)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }

            return nRet;
        }
    }
}

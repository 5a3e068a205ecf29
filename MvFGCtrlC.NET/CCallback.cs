/*
 * Registers event and exception callbacks with native code against the one handle taken at
 * construction from an interface, device or stream wrapper; both register calls pass that same
 * handle.
 */
using System;
using System.Runtime.InteropServices;

namespace MvFGCtrlC.NET
{
    public class CCallback
    {
        public delegate void EventDelegate(ref MV_FG_EVENT_INFO stBufferInfo, IntPtr pUser);
        public delegate void ExceptionDelegate(MV_FG_EXCEPTION_TYPE enExceptionType, IntPtr pUser);
        private System.Runtime.InteropServices.GCHandle _handleCallbackUser;

        /// <summary>
        /// Stays IntPtr.Zero when the parameterless constructor is used or a null wrapper is
        /// passed, and the register calls then pass zero.
        /// </summary>
        private IntPtr _handle = System.IntPtr.Zero;

        public CCallback()
        {
        }

        public CCallback(CInterface cInterface)
        {
            if (cInterface == null)
            {
                return;
            }
            _handle = cInterface.GetHandle();
        }

        public CCallback(CDevice cDevice)
        {
            if (cDevice == null)
            {
                return;
            }
            _handle = cDevice.GetHandle();
        }

        public CCallback(CStream cStream)
        {
            if (cStream == null)
            {
                return;
            }
            _handle = cStream.GetHandle();
        }

        ~CCallback()
        {
            if (_handleCallbackUser.IsAllocated)
            {
                _handleCallbackUser.Free();
            }
        }

        /// <summary>
        /// The delegate is handed to native code but not stored here, so the caller must keep it
        /// referenced for as long as it may be invoked, or the garbage collector can reclaim it.
        /// </summary>
        public Int32 RegisterEventCallBack(string strEventName, EventDelegate eventDelegate, IntPtr pUser)
        {
            return CMVFGRefC.MV_FG_RegisterEventCallBack(_handle, strEventName, eventDelegate, pUser);
        }

        public Int32 RegisterExceptionCallBack(ExceptionDelegate exceptionDelegate, IntPtr pUser)
        {
            return CMVFGRefC.MV_FG_RegisterExceptionCallBack(_handle, exceptionDelegate, pUser);
        }
    }
}

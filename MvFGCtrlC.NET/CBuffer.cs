/*
 * Wraps a native buffer handle and forwards it to MV_FG_GetBufferInfo and MV_FG_QueueBuffer.
 */
using System;

namespace MvFGCtrlC.NET
{
    public class CBuffer
    {
        private IntPtr _bufferHandle = IntPtr.Zero;

        public CBuffer(IntPtr bufferHandle)
        {
            _bufferHandle = bufferHandle;
        }

        public IntPtr GetHandle()
        {
            return _bufferHandle;
        }

        /// <summary>
        /// Only drops the stored handle and makes no native call; afterwards GetHandle and both
        /// calls below use IntPtr.Zero.
        /// </summary>
        public void Rlease()
        {
            _bufferHandle = IntPtr.Zero;
        }

        public Int32 GetBufferInfo(ref MV_FG_BUFFER_INFO stBufferInfo)
        {
            return (CMVFGRefC.MV_FG_GetBufferInfo(_bufferHandle, ref stBufferInfo));
        }

        public Int32 QueueBuffer()
        {
            return (CMVFGRefC.MV_FG_QueueBuffer(_bufferHandle));
        }
    }
}

/*
 * Exposes a native frame-grabber control library to .NET and groups acquisition buffers into
 * blocks of managed memory. CMVFGRefC declares the native entry points, and CStream wraps one
 * stream handle, passing most calls straight through and returning the native status, where 0
 * means success. CMultiBuffer holds one byte array, pins it, and announces consecutive slices of
 * it to its CStream as separate buffers. CStream keeps the groups it allocated in a list. It uses
 * that list to map fetched image buffers back to their group, and to revoke and unpin the groups
 * when acquisition stops. A group must get its sizes, Init and SetStreamHandle before Announce;
 * AllocAndAnnounceBuffer performs that sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;

namespace MvFGCtrlC.NET
{
    /// <summary>
    /// Every import returns the native status code as an int, which the wrappers below treat as
    /// success only when it is 0. Handles travel as IntPtr, and each ref parameter is filled in by
    /// the native side.
    /// </summary>
    class CMVFGRefC
    {
        /// <summary>
        /// Returns a raw pointer rather than a managed string, so callers must read the version
        /// data themselves.
        /// </summary>
        [DllImport("MVFGControl.dll")]
        public static extern IntPtr MV_FG_GetSDKVersion();

        // TL 列表管理
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_UpdateInterfaceList(UInt32 nTLayerType, ref bool bChanged);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_ReleaseTLayerResource(UInt32 nTLayerType);


        // Interface 列表管理
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetNumInterfaces( ref UInt32 nNumIfaces);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetInterfaceInfo(UInt32 nIndex, ref MV_FG_INTERFACE_INFO stIfaceInfo);

        // Interface
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_OpenInterface(UInt32 nIndex, ref IntPtr ptrIfHandle);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_OpenInterfaceEx(UInt32 nIndex, Int32 nAccess, ref IntPtr ptrIfHandle);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_OpenInterfaceByID(String strInterfaceID, Int32 nAccess, ref IntPtr ptrIfHandle);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_OpenInterfaceWithConfig(UInt32 nIndex, String strConfigFile, ref IntPtr ptrIfHandle);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_CloseInterface(IntPtr ptrIfHandle);


        // Device 列表管理
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_UpdateDeviceList(IntPtr hIface, ref bool bChanged);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetNumDevices(IntPtr hIface, ref UInt32 nNumDevices);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetDeviceInfo(IntPtr hIface, UInt32 nIndex, ref MV_FG_DEVICE_INFO stDevInfo);


        // Device
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_OpenDevice(IntPtr ptrIfHandle, UInt32 nIndex, ref IntPtr ptrDeviceHandle);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_OpenDeviceByID(IntPtr ptrIfHandle, String strDeviceID, ref IntPtr ptrDeviceHandle);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_CloseDevice(IntPtr ptrDeviceHandle);


        // Stream
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetNumStreams(IntPtr ptrDeviceHandle, ref UInt32 nNumStreams);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_OpenStream(IntPtr ptrDeviceHandle, UInt32 nIndex, ref IntPtr ptrStreamHandle);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_CloseStream(IntPtr ptrStreamHandle);
		
		[DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SetBufferNum(IntPtr ptrStreamHandle,UInt32 nBufferNum);
		
		[DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SetGrabStrategy(IntPtr ptrStreamHandle,MV_FG_GRAB_STRATEGY enGrabStrategy,Boolean bUseTrashBuffer);
		
		/// <summary>
		/// Native code keeps only a function pointer to the delegate, so the caller must hold a
		/// managed reference to it for as long as frames can arrive, or the garbage collector may
		/// collect it.
		/// </summary>
		[DllImport("MVFGControl.dll")]
        public static extern int MV_FG_RegisterFrameCallBack(IntPtr ptrStreamHandle, CStream.ImageDelegate cbFrame,IntPtr pUser);
		
		[DllImport("MVFGControl.dll")]
        public static extern int MV_FG_RegisterFrameCallBackEx(IntPtr ptrStreamHandle,CStream.ImageDelegate cbFrame,IntPtr pUser,Boolean bBufferRelease);
		
		[DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetFrameBuffer(IntPtr ptrStreamHandle,ref MV_FG_BUFFER_INFO stBufferInfo, UInt32 nTimeout);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_ReleaseFrameBuffer(IntPtr ptrStreamHandle , ref MV_FG_BUFFER_INFO stBufferInfo);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetBufferChunkData(IntPtr ptrStreamHandle, ref MV_FG_BUFFER_INFO stBufferInfo, UInt32 nIndex,ref MV_FG_CHUNK_DATA_INFO stChunkDataInfo);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetPayloadSize(IntPtr ptrStreamHandle ,ref UInt32 nPayloadSize);

        /// <summary>
        /// pBuffer must stay at a fixed address for as long as it is announced; CMultiBuffer pins
        /// its array for this. The new buffer handle comes back in hBuffer.
        /// </summary>
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_AnnounceBuffer(IntPtr ptrStreamHandle, IntPtr pBuffer, UInt32 nSize, IntPtr pPrivate ,ref IntPtr hBuffer);

        /// <summary>
        /// The memory pointer and private pointer given at announce time are handed back through
        /// the two ref parameters.
        /// </summary>
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_RevokeBuffer( IntPtr ptrStreamHandle, IntPtr ptrBufferHandle ,ref IntPtr pBuffer ,ref IntPtr pPrivate);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_FlushQueue(IntPtr ptrStreamHandle , MV_FG_BUFFER_QUEUE_TYPE enQueueType);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_StartAcquisition(IntPtr ptrStreamHandle);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_StopAcquisition(IntPtr ptrStreamHandle);

        /// <summary>
        /// ptrBuffer receives a buffer handle, which CStream wraps in a new CBuffer.
        /// </summary>
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetImageBuffer(IntPtr ptrStreamHandle, ref IntPtr ptrBuffer, UInt32 nTimeout);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetBufferInfo(IntPtr ptrBuffer, ref MV_FG_BUFFER_INFO stBufferInfo);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_QueueBuffer(IntPtr ptrBuffer);


        // Buffer管理
        [DllImport("MVMemAlloc.dll")]
        public static extern IntPtr MV_MEM_Alloc(UInt32 nSize, UInt32 nAlign);

        [DllImport("MVMemAlloc.dll")]
        public static extern void MV_MEM_Free(IntPtr ptrBuffer);
          
        
        // Image
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_DisplayOneFrame(IntPtr hPort, IntPtr hWnd, ref MV_FG_INPUT_IMAGE_INFO stInputFrameInfo);

        //------------------------------------显示叠加---------------------------------------
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_DrawRect(IntPtr hPort, ref MVFG_RECT_INFO stRectInfo);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_DrawCircle(IntPtr hPort, ref MVFG_CIRCLE_INFO stCircleInfo);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_DrawLines(IntPtr hPort, ref MVFG_LINES_INFO stLinesInfo);

        
        //-----------------------------------图像转码、存储----------------------------------
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SaveBitmap(IntPtr hPort, ref MV_FG_SAVE_BITMAP_INFO stSaveBitmapInfo);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SaveJpeg(IntPtr hPort, ref MV_FG_SAVE_JPEG_INFO stSaveJpegInfo);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SaveTiffToFile(IntPtr hPort, ref MV_FG_SAVE_TIFF_TO_FILE_INFO stSaveTiffInfo);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SavePngToFile(IntPtr hPort, ref MV_FG_SAVE_PNG_TO_FILE_INFO stSavePngInfo);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_ConvertPixelType(IntPtr hPort, ref MV_FG_CONVERT_PIXEL_INFO stConvertPixelInfo);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_HB_Decode(IntPtr hPort, ref MV_FG_HB_DECODE_PARAM stDecodeParam);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_DecodeJpeg(IntPtr hPort, ref MV_FG_DECODE_JPEG_PARAM stDecodeParam);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_ReconstructImage(IntPtr hPort, ref MV_FG_RECONSTRUCT_INFO stReconstructInfo);
        
        
        // Features
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetXMLFile(IntPtr hPort, IntPtr pData, UInt32 nDataSize, ref UInt32 nDataLen);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetNodeAccessMode(IntPtr hPort, String pstrName, ref MV_FG_NODE_ACCESS_MODE pAccessMode);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetNodeInterfaceType(IntPtr hPort, String pstrName, ref MV_FG_NODE_INTERFACE_TYPE pInterfaceType);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetIntValue(IntPtr hPort, String strValue, ref MV_FG_INTVALUE pIntValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SetIntValue(IntPtr hPort,String strValue,Int64 nValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetEnumValue(IntPtr hPort, String strValue, ref MV_FG_ENUMVALUE pEnumValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SetEnumValue(IntPtr hPort, String strValue,UInt32 nValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SetEnumValueByString(IntPtr handle, String strValue, String sValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetFloatValue(IntPtr handle,String strValue, ref MV_FG_FLOATVALUE pFloatValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SetFloatValue(IntPtr handle,String strValue,float fValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetBoolValue(IntPtr handle, String strValue, ref bool pBoolValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SetBoolValue(IntPtr handle, String strValue, bool bValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_GetStringValue(IntPtr handle, String strKey, ref MV_FG_STRINGVALUE pStringValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SetStringValue(IntPtr handle, String strKey, String sValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SetCommandValue(IntPtr handle, String strValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_SetConfigIntValue(IntPtr handle, MV_FG_CONFIG_CMD enConfigCmd, Int64 nValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_FeatureLoad(IntPtr handle, String strValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_FeatureSave(IntPtr handle, String strValue);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_FileAccessRead(IntPtr handle, ref MV_FG_FILE_ACCESS stFileAccess);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_FileAccessWrite(IntPtr handle, ref MV_FG_FILE_ACCESS stFileAccess);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_InvalidateNodes(IntPtr handle);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_ReadPort(IntPtr handle,IntPtr pBuffer,Int64 nAddress,Int64 nLength, ref Int64 pnOutLength);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_WritePort(IntPtr handle, IntPtr pBuffer, Int64 nAddress, Int64 nLength, ref Int64 pnOutLength);
        

        // Event Message
        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_RegisterEventCallBack(IntPtr ptrPort, String strEventName, CCallback.EventDelegate cbEvent, IntPtr pUser);

        [DllImport("MVFGControl.dll")]
        public static extern int MV_FG_RegisterExceptionCallBack(IntPtr ptrPort, CCallback.ExceptionDelegate cbException, IntPtr pUser);
    }

    /// <summary>
    /// Slot i of the array starts at byte PayloadSize*i. For example, PayloadSize 1000 with
    /// BufferCount 3 gives a 3000-byte array with slots at 0, 1000 and 2000, each announced as its
    /// own buffer.
    /// </summary>
    public class CMultiBuffer
    {
        /// <summary>
        /// Both sizes must be set to nonzero values before Init, which refuses a zero in either
        /// one.
        /// </summary>
        public UInt32 PayloadSize;
        public UInt32 BufferCount;

        private CStream _cStream;
        private byte[] _byteArray;
        /// <summary>
        /// Buffers whose announce succeeded and whose revoke has not yet succeeded; Contains
        /// searches this list.
        /// </summary>
        private List<CBuffer> _lBuffer = new List<CBuffer>();
        /// <summary>
        /// A single pin covers the whole array. It is taken on the first Announce and freed only
        /// once Revoke has emptied _lBuffer.
        /// </summary>
        private GCHandle _gcHandle;
        public CMultiBuffer()
        {
        }

        public void SetStreamHandle(CStream cStream)
        {
            _cStream = cStream;
        }

        public Int32 Init()
        {
            if (PayloadSize == 0 || BufferCount == 0)
            {
                return CErrorCode.MV_FG_ERR_INVALID_PARAMETER;
            }

            // One contiguous block holds BufferCount payloads back to back. The product is taken
            // in 64 bits, and a block larger than one array can hold is refused.
            UInt64 nSize = (UInt64)PayloadSize * BufferCount;
            // Worked number: a 5,000,000-byte payload times 500 buffers is 2,500,000,000 bytes,
            // which exceeds Int32.MaxValue (2,147,483,647), so the call returns
            // resource-exhausted.
            if (nSize > Int32.MaxValue)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }
            _byteArray = new byte[nSize];

            if (_byteArray == null)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }

            return 0;
        }

        /// <summary>
        /// Requires a successful Init and a prior SetStreamHandle, and otherwise returns
        /// not-initialized. It stops at the first failed announce but still returns 0 if any buffer
        /// got in. With BufferCount 4 and a failure on the third slot, two buffers are tracked and
        /// 0 is returned; the failure code comes back only when none were announced.
        /// </summary>
        public Int32 Announce()
        {
            if (_byteArray == null || _cStream == null)
            {
                return CErrorCode.MV_FG_ERR_NOT_INITIALIZED;
            }

            Int32 n32Ret = 0;
            for (int i = 0; i < BufferCount; i++)
            {
                if (!_gcHandle.IsAllocated)
                {
                    _gcHandle = GCHandle.Alloc(_byteArray, GCHandleType.Pinned);
                }
                // The address can only be taken once the array is pinned, so the pin comes first.
                // The offset fits in Int32 because Init capped the whole array at Int32.MaxValue;
                // payload 1000 at i = 2 gives offset 2000.
                IntPtr pAddr = Marshal.UnsafeAddrOfPinnedArrayElement(_byteArray, Convert.ToInt32(PayloadSize * i));
                CBuffer cBuffer = null;
                n32Ret = _cStream.AnnounceBuffer(pAddr, PayloadSize, IntPtr.Zero, out cBuffer);
                if (0 != n32Ret)
                {
                    break;
                }
                _lBuffer.Add(cBuffer);
            }

            if (_lBuffer.Count == 0)
            {
                return n32Ret;
            }
            return 0;
        }

        /// <summary>
        /// Every tracked buffer is queued, the status of each call is not inspected, and 0 is
        /// always returned.
        /// </summary>
        public Int32 QueueBuffer()
        {
            foreach (var cBuffer in _lBuffer)
            {
                cBuffer.QueueBuffer();
            }
            return 0;
        }

        /// <summary>
        /// A revoked buffer leaves the group. One whose revoke failed stays, and so does the pin,
        /// because the driver may still write to it; the last failure status is returned.
        /// </summary>
        public Int32 Revoke()
        {
            Int32 n32Ret = 0;
            // The loop iterates over a copy because successful revokes remove items from _lBuffer,
            // and changing a List while it is being enumerated throws InvalidOperationException.
            foreach (var cBuffer in _lBuffer.ToArray())
            {
                IntPtr pBuffer = IntPtr.Zero;
                IntPtr pPrivate = IntPtr.Zero;
                Int32 n32RevokeRet = _cStream.RevokeBuffer(cBuffer, ref pBuffer, ref pPrivate);
                if (0 != n32RevokeRet)
                {
                    n32Ret = n32RevokeRet;
                    continue;
                }
                _lBuffer.Remove(cBuffer);
            }
            if (_lBuffer.Count == 0 && _gcHandle.IsAllocated)
            {
                _gcHandle.Free();
            }
            return n32Ret;
        }

        /// <summary>
        /// Buffers are matched by native handle rather than by object identity, because
        /// GetImageBuffer builds a new CBuffer wrapper for a handle that is already tracked here.
        /// </summary>
        public Boolean Contains(CBuffer cBuffer)
        {
            if (null == cBuffer)
            {
                return false;
            }

            foreach (var buffer in _lBuffer)
            {
                if (buffer.GetHandle() == cBuffer.GetHandle())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the backing array itself, not a copy; the data for slot i starts at offset
        /// PayloadSize*i.
        /// </summary>
        public byte[] GetByte()
        {
            return _byteArray;
        }
    }

    public class CStream
    {
        private IntPtr _streamHandle = IntPtr.Zero;

        GCHandle _handleFrameCallbackUser;
        /// <summary>
        /// Holds the groups created by AllocAndAnnounceBuffer. GetImageBuffer searches them to find
        /// a buffer's owner, and they stay listed until a revoke of the whole group succeeds.
        /// </summary>
        private List<CMultiBuffer> _lMultiBuffer = new List<CMultiBuffer>();



        public CStream(IntPtr streamHandle)
        {
            _streamHandle = streamHandle;
        }

        ~CStream()
        {
            if (_handleFrameCallbackUser.IsAllocated)
            {
                _handleFrameCallbackUser.Free();
            }
        }

        public IntPtr GetHandle()
        {
            return _streamHandle;
        }

        public Int32 CloseStream()
        {
            return CMVFGRefC.MV_FG_CloseStream(_streamHandle);
        }

        public Int32 SetBufferNum(UInt32 nBufferNum)
        {
            return CMVFGRefC.MV_FG_SetBufferNum(_streamHandle, nBufferNum);
        }

        public Int32 SetGrabStrategy(MV_FG_GRAB_STRATEGY enGrabStrategy, Boolean bUseTrashBuffer)
        {
            return CMVFGRefC.MV_FG_SetGrabStrategy(_streamHandle, enGrabStrategy, bUseTrashBuffer);
        }

        public Int32 GetFrameBuffer(ref MV_FG_BUFFER_INFO stBufferInfo, UInt32 nTimeout)
        {
            return CMVFGRefC.MV_FG_GetFrameBuffer(_streamHandle, ref stBufferInfo, nTimeout);
        }

        /// <summary>
        /// The struct is passed by value and then by ref to native code, so any change the native
        /// side makes stays in the local copy and the caller does not see it.
        /// </summary>
        public Int32 ReleaseFrameBuffer(MV_FG_BUFFER_INFO stBufferInfo)
        {
            return CMVFGRefC.MV_FG_ReleaseFrameBuffer(_streamHandle, ref stBufferInfo);
        }

        public Int32 GetBufferChunkData(MV_FG_BUFFER_INFO stBufferInfo,UInt32 nIndex, ref MV_FG_CHUNK_DATA_INFO stChunkData)
        {
            return CMVFGRefC.MV_FG_GetBufferChunkData(_streamHandle, ref stBufferInfo, nIndex,ref stChunkData);
        }

        public Int32 GetPayloadSize(ref UInt32 nPayloadSize)
        {
            return CMVFGRefC.MV_FG_GetPayloadSize(_streamHandle,ref  nPayloadSize);
        }

        /// <summary>
        /// On native failure the call returns that status with cBuffer set to null; on success
        /// cBuffer wraps the new handle.
        /// </summary>
        public Int32 AnnounceBuffer(IntPtr pBuffer, UInt32 nSize, IntPtr pPrivate,out CBuffer cBuffer)
        {
            Int32 n32Ret = 0;
            IntPtr pHandle = IntPtr.Zero;
            n32Ret = CMVFGRefC.MV_FG_AnnounceBuffer(_streamHandle, pBuffer, nSize, pPrivate, ref pHandle);
            if (0 != n32Ret)
            {
                cBuffer = null;
                return n32Ret;
            }
            cBuffer = new CBuffer(pHandle);
            if (null == cBuffer)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }

            return n32Ret;
        }

        /// <summary>
        /// Rlease is called on the wrapper only after the native revoke succeeds. On failure the
        /// CBuffer is left as it was, so the revoke can be tried again.
        /// </summary>
        public Int32 RevokeBuffer(CBuffer cBuffer,ref IntPtr pBuffer, ref IntPtr pPrivate)
        {
            Int32 n32Ret = CMVFGRefC.MV_FG_RevokeBuffer(_streamHandle, cBuffer.GetHandle(), ref pBuffer, ref pPrivate);
            if (0 != n32Ret)
            {
                return n32Ret;
            }

            cBuffer.Rlease();
            return n32Ret;
        }

        public Int32 FlushQueue(MV_FG_BUFFER_QUEUE_TYPE enQueueType)
        {
            return CMVFGRefC.MV_FG_FlushQueue(_streamHandle, enQueueType);
        }


        public delegate void ImageDelegate(ref MV_FG_BUFFER_INFO stBufferInfo, IntPtr pUser);
        /// <summary>
        /// The same keep-alive rule as for the native registration applies: the delegate passed
        /// here must outlive the callbacks.
        /// </summary>
        public Int32 RegisterImageCallBack(CStream.ImageDelegate imageDelegate, IntPtr pUser)
        {
            return CMVFGRefC.MV_FG_RegisterFrameCallBack(_streamHandle, imageDelegate, pUser);
        }

        public Int32 RegisterImageCallBack(CStream.ImageDelegate imageDelegate, IntPtr pUser, Boolean bBufferRelease)
        {
            return CMVFGRefC.MV_FG_RegisterFrameCallBackEx(_streamHandle, imageDelegate, pUser, bBufferRelease);
        }
        
        public Int32 StartAcquisition()
        {
            return CMVFGRefC.MV_FG_StartAcquisition(_streamHandle);
        }

        public Int32 StopAcquisition()
        {
            // Acquisition stops before every tracked group's buffers are revoked and unpinned, so
            // the driver no longer writes to them. A group that is fully revoked leaves the list.
            Int32 n32Ret = CMVFGRefC.MV_FG_StopAcquisition(_streamHandle);
            // A group whose Revoke returns nonzero stays in the list, so a later RevokeBuffer or
            // StopAcquisition can retry it. Revoke failures are not passed to the caller; only the
            // native stop status is returned.
            _lMultiBuffer.RemoveAll(cMultiBuffer => 0 == cMultiBuffer.Revoke());
            return n32Ret;
        }

        /// <summary>
        /// A new wrapper is built on every call, even when the handle has been returned before.
        /// </summary>
        public Int32 GetImageBuffer(out CBuffer cBuffer, UInt32 nTimeout)
        {
            Int32 n32Ret = 0;

            IntPtr pHandle = IntPtr.Zero;
            n32Ret = CMVFGRefC.MV_FG_GetImageBuffer(_streamHandle, ref pHandle, nTimeout);

            if (0 != n32Ret)
            {
                cBuffer = null;
                return n32Ret;
            }
            
            cBuffer = new CBuffer(pHandle);
            if (null == cBuffer)
            {
                return CErrorCode.MV_FG_ERR_RESOURCE_EXHAUSTED;
            }

            return n32Ret;
        }

        /// <summary>
        /// Sizes a group at nImageCountPerBuffer times the stream's payload size, announces it, and
        /// adds it to the list only if Announce succeeds. The buffers are announced but not queued;
        /// queuing them is left to the caller through CMultiBuffer.QueueBuffer.
        /// </summary>
        public Int32 AllocAndAnnounceBuffer(UInt32 nImageCountPerBuffer, out CMultiBuffer cMultiBuffer)
        {
            cMultiBuffer = null;

            Int32 n32Ret = 0;
            UInt32 nPayloadSize = 0;
            n32Ret = GetPayloadSize(ref nPayloadSize);
            if (0 != n32Ret)
            {
                return n32Ret;
            }

            cMultiBuffer = new CMultiBuffer();
            cMultiBuffer.PayloadSize = nPayloadSize;
            cMultiBuffer.BufferCount = nImageCountPerBuffer;
            // Init's status is not checked here, but a failed Init leaves the array null, so
            // Announce returns not-initialized. For example, nImageCountPerBuffer 0 makes Init
            // fail, and this method then returns the not-initialized code.
            cMultiBuffer.Init();

            // This must come before Announce, which refuses a group that has no stream.
            cMultiBuffer.SetStreamHandle(this);
            n32Ret = cMultiBuffer.Announce();
            if (0 != n32Ret)
            {
                // Announce fails only when no buffer was announced, so this call mostly frees a
                // pin taken before the first announce failed.
                cMultiBuffer.Revoke();
                return n32Ret;
            }
            _lMultiBuffer.Add(cMultiBuffer);
            return 0;
        }

        /// <summary>
        /// A null group returns the invalid-parameter code used by Init. Otherwise the group is
        /// revoked, and leaves the tracked list once all its buffers are revoked.
        /// </summary>
        public Int32 RevokeBuffer(CMultiBuffer cMultiBuffer)
        {
            if (null == cMultiBuffer)
            {
                return CErrorCode.MV_FG_ERR_INVALID_PARAMETER;
            }

            Int32 n32Ret = cMultiBuffer.Revoke();
            if (0 == n32Ret)
            {
                _lMultiBuffer.Remove(cMultiBuffer);
            }
            return n32Ret;
        }

        /// <summary>
        /// Fetches up to nImageCountPerBuffer buffers one at a time, giving each fetch the full
        /// timeout. The first buffer picks the owning group from _lMultiBuffer, and each later
        /// buffer must belong to that same group. A count of 0 skips the loop and returns 0 with a
        /// null group.
        /// </summary>
        public Int32 GetImageBuffer(UInt32 nImageCountPerBuffer,out CMultiBuffer cMultiBuffer, UInt32 nTimeout)
        {
            cMultiBuffer = null;
            Int32 n32Ret = 0;
            List<CBuffer> lBuffer = new List<CBuffer>();
            for (int i = 0; i < nImageCountPerBuffer; i++)
            {
                IntPtr pHandle = IntPtr.Zero;
                n32Ret = CMVFGRefC.MV_FG_GetImageBuffer(_streamHandle, ref pHandle, nTimeout);

                if (0 != n32Ret)
                {
                    break;
                }

                CBuffer cBuffer = new CBuffer(pHandle);
                MV_FG_BUFFER_INFO stBufferInfo = new MV_FG_BUFFER_INFO();
                cBuffer.GetBufferInfo(ref stBufferInfo);
                lBuffer.Add(cBuffer);
                
                //返回所属的multibuffer
                if (cMultiBuffer == null)
                {
                    foreach (var multibuffer in _lMultiBuffer)
                    {
                        if (multibuffer.Contains(cBuffer))
                        {
                            cMultiBuffer = multibuffer;
                            break;
                        }
                    }

                    if (cMultiBuffer == null)
                    {
                        // The first buffer belongs to no tracked group, so the call returns
                        // not-available with cMultiBuffer still null.
                        n32Ret = CErrorCode.MV_FG_ERR_NOT_AVAILABLE;
                        break;
                    }
                }
                else
                {
                    if (!cMultiBuffer.Contains(cBuffer))
                    {
                        // Example: with a count of 3, two buffers from group A and a third from
                        // group B clear the group, return invalid-value, and requeue all three.
                        cMultiBuffer = null;
                        n32Ret = CErrorCode.MV_FG_ERR_INVALID_VALUE;
                        break;
                    }
                }
            }

            // Every buffer taken in this call is handed back, including the one that failed the
            // group check. If a native fetch fails after the first buffer, cMultiBuffer still
            // refers to the group found earlier.
            if (0 != n32Ret)
            {
                foreach (var buffer in lBuffer)
                {
                    buffer.QueueBuffer();
                }
            }
            return n32Ret;
        }
    }
}

/*
 * Every struct here lacks a StructLayout attribute, so it keeps C#'s default sequential layout,
 * and its field order is the native order: moving, adding or removing a field shifts every later
 * offset. Text fields are fixed ByValTStr buffers marshaled with the default ANSI charset, so a
 * field of SizeConst 64 keeps at most 63 characters plus the terminator. Request structs pair a
 * caller-owned buffer pointer and its capacity (the ...Size field) with a length the call writes
 * back (the ...Len field). Callers fill these structs and pass them by ref, as the example program
 * does.
 */
using System;
using System.Runtime.InteropServices;

namespace MvFGCtrlC.NET
{
    /// <summary>
    /// Native layouts of the structs and enums the wrapper passes to MVFGControl. Pixel types are
    /// the GigE Vision (PFNC) codes, e.g. Mono8 0x01080001, held in a plain UInt32.
    /// </summary>
    public struct MV_FG_INTERFACE_INFO
    {
        public UInt32 nTLayerType;      // MV_FG_*_INTERFACE of CParamDefine
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chInterfaceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chSerialNumber;
    }

    public struct MV_FG_DEVICE_INFO
    {
        public UInt32 nDevType;         // MV_FG_*_DEVICE of CParamDefine
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chUserDefinedName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string chDeviceID;
    }

    public struct MV_FG_BUFFER_INFO
    {
        /// <summary>
        /// This memory belongs to the stream. The example copies nFilledSize bytes out of it first,
        /// and only then calls ReleaseFrameBuffer to hand the buffer back.
        /// </summary>
        public IntPtr pBuffer;
        public UInt32 nSize;
        /// <summary>
        /// Length of valid data in pBuffer; the example copies this many bytes, not nSize.
        /// </summary>
        public UInt32 nFilledSize;
        public UInt32 nWidth;
        public UInt32 nHeight;
        public UInt32 enPixelType;
        public UInt32 nNumChunks;
        public UInt64 nFrameID;
        public UInt64 nDevTimeStamp;
        public IntPtr pPrivate;
    }

    public struct MV_FG_CHUNK_DATA_INFO
    {
        public IntPtr pChunkData;
        public UInt32 nChunkID;
        public UInt32 nChunkLen;
    }

    public enum MV_FG_GRAB_STRATEGY
    {
        MV_FG_GrabStrategy_OneByOne = 0,
        MV_FG_GrabStrategy_LatestImagesOnly = 1,
        MV_FG_GrabStrategy_LatestImages = 2,
        MV_FG_GrabStrategy_UpcomingImage = 3,
    }

    public enum MV_FG_BUFFER_QUEUE_TYPE
    {
        MV_FG_BUFFER_QUEUE_INPUT_TO_OUTPUT = 0,
        MV_FG_BUFFER_QUEUE_OUTPUT_DISCARD = 1,
        MV_FG_BUFFER_QUEUE_ALL_TO_INPUT = 2,
        MV_FG_BUFFER_QUEUE_UNQUEUED_TO_INPUT = 3,
        MV_FG_BUFFER_QUEUE_ALL_DISCARD = 4,
    }

    public struct MV_FG_INPUT_IMAGE_INFO
    {
        public UInt32 nWidth;
        public UInt32 nHeight;
        public UInt32 enPixelType;
        public IntPtr pImageBuf;
        public UInt32 nImageBufLen;
    }

    public struct MV_FG_OUTPUT_IMAGE_INFO
    {
        public UInt32 nWidth;
        public UInt32 nHeight;
        public UInt32 enPixelType;
        public IntPtr pImageBuf;
        /// <summary>
        /// Capacity the caller gives for pImageBuf. By the same pairing as the save structs,
        /// nImageBufLen below is the length the call writes.
        /// </summary>
        public UInt32 nImageBufSize;
        public UInt32 nImageBufLen;
    }

    /// <summary>
    /// Splits a line-interleaved image into as many images as the value says.
    /// </summary>
    public enum MV_FG_RECONSTRUCT_MODE
    {
        MV_FG_SPLIT_BY_LINE_2 = 2,
        MV_FG_SPLIT_BY_LINE_3 = 3,
        MV_FG_SPLIT_BY_LINE_4 = 4,
        MV_FG_SPLIT_BY_LINE_5 = 5,
        MV_FG_SPLIT_BY_LINE_6 = 6,
        MV_FG_SPLIT_BY_LINE_7 = 7,
        MV_FG_SPLIT_BY_LINE_8 = 8,
    }

    /// <summary>
    /// MVFG_RECT_INFO, MVFG_CIRCLE_INFO and MVFG_LINES_INFO each put four geometry floats first,
    /// then the same colour, alpha and line-width tail in the same order.
    /// </summary>
    public struct MVFG_RECT_INFO
    {
        public float fTop;
        public float fBottom;
        public float fLeft;
        public float fRight;
        public float fR;
        public float fG;
        public float fB;
        public float fAlpha;
        public UInt32 nLineWidth;
    }

    public struct MVFG_CIRCLE_INFO
    {
        public float fCenterX;
        public float fCenterY;
        public float fRadiusX;
        public float fRadiusY;
        public float fR;
        public float fG;
        public float fB;
        public float fAlpha;
        public UInt32 nLineWidth;
    }

    public struct MVFG_LINES_INFO
    {
        public float fStartX;
        public float fStartY;
        public float fEndX;
        public float fEndY;
        public float fR;
        public float fG;
        public float fB;
        public float fAlpha;
        public UInt32 nLineWidth;
    }

    /// <summary>
    /// The example sets pBmpBuf and nBmpBufSize, calls SaveBitmap, then writes exactly nBmpBufLen
    /// bytes from pBmpBuf to a file, so that field is the encoded length.
    /// </summary>
    public struct MV_FG_SAVE_BITMAP_INFO
    {
        public MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
        public IntPtr pBmpBuf;
        public UInt32 nBmpBufSize;
        public UInt32 nBmpBufLen;
    }

    public struct MV_FG_SAVE_JPEG_INFO
    {
        /// <summary>
        /// The input struct is nested by value, so its five fields sit inline at the start of this
        /// struct's native layout. The example reuses one MV_FG_INPUT_IMAGE_INFO for both BMP and
        /// JPEG.
        /// </summary>
        public MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
        public IntPtr pJpgBuf;
        public UInt32 nJpgBufSize;
        public UInt32 nJpgBufLen;
        public UInt32 nJpgQuality;      // 1 to 100
    }

    public struct MV_FG_SAVE_TIFF_TO_FILE_INFO
    {
        public MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
        /// <summary>
        /// The path is copied into a 256-character inline field, so at most 255 characters reach
        /// the native side and a longer path is cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string pcImagePath;
    }

    public struct MV_FG_SAVE_PNG_TO_FILE_INFO
    {
        public MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string pcImagePath;
    }

    /// <summary>
    /// stOutputImageInfo.enPixelType is the pixel type to convert to.
    /// </summary>
    public struct MV_FG_CONVERT_PIXEL_INFO
    {
        public MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
        public MV_FG_OUTPUT_IMAGE_INFO stOutputImageInfo;
    }

    /// <summary>
    /// Same field order as MV_FG_DECODE_JPEG_PARAM: source pointer and length; width, height and
    /// target pixel type; then a destination pointer with its capacity (nDstBufSize) and written
    /// length (nDstBufLen).
    /// </summary>
    public struct MV_FG_HB_DECODE_PARAM
    {
        public IntPtr pSrcBuf;
        public UInt32 nSrcLen;
        public UInt32 nWidth;
        public UInt32 nHeight;
        public UInt32 enDstPixelType;
        public IntPtr pDstBuf;
        public UInt32 nDstBufSize;
        public UInt32 nDstBufLen;
    }

    public struct MV_FG_DECODE_JPEG_PARAM
    {
        public IntPtr pSrcBuf;
        public UInt32 nSrcLen;
        public UInt32 nWidth;
        public UInt32 nHeight;
        public UInt32 enDstPixelType;
        public IntPtr pDstBuf;
        public UInt32 nDstBufSize;
        public UInt32 nDstBufLen;
    }

    public struct MV_FG_EVENT_INFO
    {
        /// <summary>
        /// A 128-character inline name, unlike the 64-character fields elsewhere; pEventData is a
        /// native pointer to nEventDataSize bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string EventName;
        public UInt32 nEventID;
        public UInt64 nTimestamp;
        public IntPtr pEventData;
        public UInt32 nEventDataSize;
    }

    public enum MV_FG_EXCEPTION_TYPE
    {
        MV_FG_EXCEPTION_DEV_DISCONNECT = 1,
    }

    public enum MV_FG_NODE_ACCESS_MODE
    {
        ACCESS_MODE_NI = 0,
        ACCESS_MODE_NA = 1,
        ACCESS_MODE_WO = 2,
        ACCESS_MODE_RO = 3,
        ACCESS_MODE_RW = 4,
    }

    public enum MV_FG_NODE_INTERFACE_TYPE
    {
        INTERFACE_TYPE_Value = 0,
        INTERFACE_TYPE_Base = 1,
        INTERFACE_TYPE_Integer = 2,
        INTERFACE_TYPE_Boolean = 3,
        INTERFACE_TYPE_Command = 4,
        INTERFACE_TYPE_Float = 5,
        INTERFACE_TYPE_String = 6,
        INTERFACE_TYPE_Register = 7,
        INTERFACE_TYPE_Category = 8,
        INTERFACE_TYPE_Enumeration = 9,
        INTERFACE_TYPE_EnumEntry = 10,
        INTERFACE_TYPE_Port = 11,
    }

    public struct MV_FG_INTVALUE
    {
        public Int64 nCurValue;
        public Int64 nMax;
        public Int64 nMin;
        public Int64 nInc;
    }

    public struct MV_FG_ENUMVALUE
    {
        public UInt32 nCurValue;
        public UInt32 nSupportedNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nSupportValue;

        /// <summary>
        /// Use this constructor rather than new MV_FG_ENUMVALUE(). It gives nSupportValue the 64
        /// elements its ByValArray SizeConst declares, while the parameterless form leaves the
        /// array null.
        /// </summary>
        public MV_FG_ENUMVALUE(uint nAnyNum)
        {
            nCurValue = 0;
            nSupportedNum = 0;
            nSupportValue = new UInt32[64];
        }
    }

    public struct MV_FG_FLOATVALUE
    {
        public float fCurValue;
        public float fMax;
        public float fMin;
    }

    public struct MV_FG_STRINGVALUE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string strCurValue;
        public Int64 nMaxLength;
    }

    public enum MV_FG_CONFIG_CMD
    {
    }

    public struct MV_FG_FILE_ACCESS
    {
        /// <summary>
        /// LPStr, unlike the ByValTStr fields elsewhere, marshals each name as a pointer to a
        /// separately allocated ANSI string, so natively this struct is two pointers and holds no
        /// inline text.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string pUserFileName;
        [MarshalAs(UnmanagedType.LPStr)]
        public string pDevFileName;
    }
}

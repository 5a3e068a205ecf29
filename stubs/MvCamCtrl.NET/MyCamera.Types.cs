// Stand-in for the camera SDK's .NET class MyCamera: the constants, enums and structs that
// part 002 uses. Values are this stand-in's own, except the pixel types (GigE Vision PFNC codes).
using System;
using System.Runtime.InteropServices;

namespace MvCamCtrl.NET
{
    /// <summary>Pixel types, valued by their PFNC codes: bits 16 to 23 hold the bits per pixel.</summary>
    public enum MvGvspPixelType
    {
        PixelType_Gvsp_Mono8 = 0x01080001,
        PixelType_Gvsp_Mono10 = 0x01100003,
        PixelType_Gvsp_Mono10_Packed = 0x010C0004,
        PixelType_Gvsp_Mono12 = 0x01100005,
        PixelType_Gvsp_Mono12_Packed = 0x010C0006,
        PixelType_Gvsp_Mono16 = 0x01100007,
        PixelType_Gvsp_BayerGR8 = 0x01080008,
        PixelType_Gvsp_BayerRG8 = 0x01080009,
        PixelType_Gvsp_BayerGB8 = 0x0108000A,
        PixelType_Gvsp_BayerBG8 = 0x0108000B,
        PixelType_Gvsp_BayerGR10 = 0x0110000C,
        PixelType_Gvsp_BayerRG10 = 0x0110000D,
        PixelType_Gvsp_BayerGB10 = 0x0110000E,
        PixelType_Gvsp_BayerBG10 = 0x0110000F,
        PixelType_Gvsp_BayerGR12 = 0x01100010,
        PixelType_Gvsp_BayerRG12 = 0x01100011,
        PixelType_Gvsp_BayerGB12 = 0x01100012,
        PixelType_Gvsp_BayerBG12 = 0x01100013,
        PixelType_Gvsp_RGB8_Packed = 0x02180014,
        PixelType_Gvsp_BGR8_Packed = 0x02180015,
        PixelType_Gvsp_RGBA8_Packed = 0x02200016,
        PixelType_Gvsp_BGRA8_Packed = 0x02200017,
        PixelType_Gvsp_YUV422_Packed = 0x0210001F,
        PixelType_Gvsp_BayerGR10_Packed = 0x010C0026,
        PixelType_Gvsp_BayerRG10_Packed = 0x010C0027,
        PixelType_Gvsp_BayerGB10_Packed = 0x010C0028,
        PixelType_Gvsp_BayerBG10_Packed = 0x010C0029,
        PixelType_Gvsp_BayerGR12_Packed = 0x010C002A,
        PixelType_Gvsp_BayerRG12_Packed = 0x010C002B,
        PixelType_Gvsp_BayerGB12_Packed = 0x010C002C,
        PixelType_Gvsp_BayerBG12_Packed = 0x010C002D,
        PixelType_Gvsp_BayerGR16 = 0x0110002E,
        PixelType_Gvsp_BayerRG16 = 0x0110002F,
        PixelType_Gvsp_BayerGB16 = 0x01100030,
        PixelType_Gvsp_BayerBG16 = 0x01100031,
        PixelType_Gvsp_YUV422_YUYV_Packed = 0x02100032,
        // No PFNC code: a custom one (bit 31 set), 8 bits per pixel.
        PixelType_Gvsp_BayerRBGG8 = unchecked((int)0x81080001),
    }

    public partial class MyCamera
    {
        public const int MV_OK = 0;
        public const int MV_E_HANDLE = unchecked((int)0x80000001);
        public const int MV_E_SUPPORT = unchecked((int)0x80000002);
        public const int MV_E_BUFOVER = unchecked((int)0x80000003);
        public const int MV_E_CALLORDER = unchecked((int)0x80000004);
        public const int MV_E_PARAMETER = unchecked((int)0x80000005);
        public const int MV_E_RESOURCE = unchecked((int)0x80000006);
        public const int MV_E_NODATA = unchecked((int)0x80000007);
        public const int MV_E_PRECONDITION = unchecked((int)0x80000008);
        public const int MV_E_VERSION = unchecked((int)0x80000009);
        public const int MV_E_NOENOUGH_BUF = unchecked((int)0x8000000A);
        public const int MV_E_UNKNOW = unchecked((int)0x8000000B);
        public const int MV_E_GC_GENERIC = unchecked((int)0x8000000C);
        public const int MV_E_GC_ACCESS = unchecked((int)0x8000000D);
        public const int MV_E_ACCESS_DENIED = unchecked((int)0x8000000E);
        public const int MV_E_BUSY = unchecked((int)0x8000000F);
        public const int MV_E_NETER = unchecked((int)0x80000010);

        // Transport layers, one bit each.
        public const int MV_GIGE_DEVICE = 0x01;
        /// <summary>
        /// USB devices are 0x02 in this stub, while the camera SDK itself gives MV_USB_DEVICE 0x04,
        /// so a type read from real device info would not match here.
        /// </summary>
        public const int MV_USB_DEVICE = 0x02;
        public const int MV_GENTL_GIGE_DEVICE = 0x04;
        public const int MV_GENTL_CAMERALINK_DEVICE = 0x08;
        public const int MV_GENTL_CXP_DEVICE = 0x10;
        public const int MV_GENTL_XOF_DEVICE = 0x20;

        /// <summary>
        /// Only single-frame mode is declared; the SDK enum also has multi-frame and continuous
        /// modes.
        /// </summary>
        public enum MV_CAM_ACQUISITION_MODE { MV_ACQ_MODE_SINGLE = 0 }
        public enum MV_CAM_EXPOSURE_AUTO_MODE
        {
            MV_EXPOSURE_AUTO_MODE_OFF = 0,
            MV_EXPOSURE_AUTO_MODE_ONCE = 1,
            MV_EXPOSURE_AUTO_MODE_CONTINUOUS = 2,
        }
        public enum MV_SORT_METHOD { SortMethod_SerialNumber = 0 }
        /// <summary>
        /// IFT_IRegister is missing between IFT_IString and IFT_ICategory. So IFT_ICategory and
        /// every later entry is one lower than in the SDK, which follows GenApi order: category is
        /// 7 here against 8 there.
        /// </summary>
        public enum MV_XML_InterfaceType
        {
            IFT_IValue, IFT_IBase, IFT_IInteger, IFT_IBoolean, IFT_ICommand, IFT_IFloat,
            IFT_IString, IFT_ICategory, IFT_IEnumeration, IFT_IEnumEntry, IFT_IPort,
        }
        public enum MV_XML_AccessMode { AM_NI, AM_NA, AM_WO, AM_RO, AM_RW }

        const int InfoBlockSize = 320; // the largest info struct (the GenTL one, 5 x 64 bytes)
        const int NameSize = 64;
        const int StringValueSize = 256;
        const int MaxDevices = 256;
        const int MaxNodes = 128;
        const int MaxEnumEntries = 64;

        /// <summary>One block of bytes, seen through each transport layer's info view.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SPECIAL_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = InfoBlockSize)]
            public byte[] Block;
            public byte[] stGigEInfo { get { return Block; } }
            public byte[] stUsb3VInfo { get { return Block; } }
            public byte[] stCMLInfo { get { return Block; } }
            public byte[] stCXPInfo { get { return Block; } }
            public byte[] stXoFInfo { get { return Block; } }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nTLayerType;
            public SPECIAL_INFO SpecialInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxDevices)]
            public IntPtr[] pDeviceInfo;
        }

        /// <summary>
        /// The SDK's GigE info struct starts with IP configuration fields and has shorter name
        /// fields in another order. These four 64-byte names are this stub's layout only.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_GIGE_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chUserDefinedName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chSerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chManufacturerName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chModelName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_USB3_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chUserDefinedName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chSerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chManufacturerName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chModelName;
        }

        // The three GenTL info structs share one layout, so any of them reads the same block.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_CML_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chInterfaceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chUserDefinedName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chSerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chManufacturerInfo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chModelName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_CXP_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chInterfaceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chUserDefinedName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chSerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chManufacturerInfo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chModelName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_XOF_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chInterfaceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chUserDefinedName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chSerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chManufacturerInfo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string chModelName;
        }

        /// <summary>
        /// The SDK's MVCC value structs end with reserved words, which this stub leaves out here
        /// and in the value structs below, so their native sizes are smaller than the SDK's.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MVCC_INTVALUE_EX
        {
            public long nCurValue;
            public long nMax;
            public long nMin;
            public long nInc;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MVCC_FLOATVALUE
        {
            public float fCurValue;
            public float fMax;
            public float fMin;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MVCC_ENUMVALUE
        {
            public uint nCurValue;
            public uint nSupportedNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxEnumEntries)]
            public uint[] nSupportValue;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MVCC_ENUMENTRY
        {
            public uint nValue;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NameSize)]
            public byte[] chSymbolic;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MVCC_STRINGVALUE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = StringValueSize)] public string chCurValue;
            public long nMaxLength;
        }

        /// <summary>
        /// The SDK's struct also holds timestamps and other fields between nFrameNum and nFrameLen
        /// and after nExtendHeight, so this one is shorter and its offsets differ.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MV_FRAME_OUT_INFO_EX
        {
            public ushort nWidth;
            public ushort nHeight;
            public MvGvspPixelType enPixelType;
            public uint nFrameNum;
            public uint nFrameLen;
            public uint nExtendWidth;
            public uint nExtendHeight;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_FRAME_OUT
        {
            public IntPtr pBufAddr;
            public MV_FRAME_OUT_INFO_EX stFrameInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_HB_DECODE_PARAM
        {
            public IntPtr pSrcBuf;
            public uint nSrcLen;
            public uint nWidth;                     // out
            public uint nHeight;                    // out
            public IntPtr pDstBuf;
            public uint nDstBufSize;
            public uint nDstBufLen;                 // out: bytes written, or needed on MV_E_BUFOVER
            public MvGvspPixelType enDstPixelType;  // out
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_PIXEL_CONVERT_PARAM_EX
        {
            public uint nWidth;
            public uint nHeight;
            public MvGvspPixelType enSrcPixelType;
            public IntPtr pSrcData;
            public uint nSrcDataLen;
            public MvGvspPixelType enDstPixelType;
            public IntPtr pDstBuffer;
            public uint nDstLen;                    // out
            public uint nDstBufferSize;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_XML_NODE_FEATURE
        {
            public MV_XML_InterfaceType enType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string strName;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_XML_NODES_LIST
        {
            public uint nNodeNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxNodes)]
            public MV_XML_NODE_FEATURE[] stNodes;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_XML_FEATURE_Integer
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string strName;
            public MV_XML_AccessMode enAccessMode;
            public long nValue;
            public long nMinValue;
            public long nMaxValue;
            public long nIncrement;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_XML_FEATURE_Float
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string strName;
            public MV_XML_AccessMode enAccessMode;
            public double dfValue;
            public double dfMinValue;
            public double dfMaxValue;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_XML_FEATURE_String
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string strName;
            public MV_XML_AccessMode enAccessMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = StringValueSize)] public string strValue;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_XML_FEATURE_Command
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string strName;
            public MV_XML_AccessMode enAccessMode;
        }

        /// <summary>One symbolic name of an enumeration feature.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_XML_SYMBOLIC
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string str;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_XML_FEATURE_Enumeration
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string strName;
            public MV_XML_AccessMode enAccessMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)] public string strCurrentSymbolic;
            public int nSymbolicNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxEnumEntries)]
            public MV_XML_SYMBOLIC[] strSymbolic;
        }
    }
}

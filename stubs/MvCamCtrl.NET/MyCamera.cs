// Stand-in for the camera SDK's .NET class MyCamera: a handle on one simulated camera or capture
// card. It offers only what part 002 calls, on six simulated cameras (one per transport layer) and
// the four capture cards that host the GenTL ones.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace MvCamCtrl.NET
{
    public partial class MyCamera
    {
        /// <summary>
        /// Binds a handle to one of six fixed simulated cameras or four capture cards, kept in
        /// static lists for the whole process, so every handle on the same serial or card ID shares
        /// its feature values and frame queue. Enumeration fills each device's own unmanaged info
        /// block, and CreateDevice or CreateInterfaceByID binds the handle by serial or ID. Feature
        /// and grab calls need the Open call first, else they give MV_E_CALLORDER. Feature calls
        /// lock the target's Sync and look names up in its node dictionary, whose overrides add the
        /// camera's rules. Grabbing queues frames computed from pixel position and frame number,
        /// and nothing here talks to hardware, unlike the SDK, which enumerates, opens and grabs
        /// from real devices.
        /// </summary>
        const string Manufacturer = "SimVision";
        const int HBHeaderSize = 16;          // magic, width, height, pixel type; the raw frame follows
        const int HBMagic = 0x31534248;       // "HBS1"

        static readonly MvGvspPixelType[] MonoFormats =
            { MvGvspPixelType.PixelType_Gvsp_Mono8, MvGvspPixelType.PixelType_Gvsp_Mono12 };

        static MvGvspPixelType[] ColorFormats(MvGvspPixelType bayer)
        {
            return new[] { bayer, MvGvspPixelType.PixelType_Gvsp_RGB8_Packed, MvGvspPixelType.PixelType_Gvsp_BGR8_Packed };
        }

        // The simulated devices and cards live for the process, so written values stay.
        static readonly List<SimDevice> Devices = new List<SimDevice>
        {
            new SimDevice(MV_GIGE_DEVICE, "GV0203", "SV-GE1280M", "", null, 1280, 960, MonoFormats, false, false, 8164),
            new SimDevice(MV_USB_DEVICE, "U30101", "SV-U3-1024C", "Bench", null, 1024, 768,
                ColorFormats(MvGvspPixelType.PixelType_Gvsp_BayerRG8), true, false, 0),
            new SimDevice(MV_GENTL_GIGE_DEVICE, "GT0302", "SV-GT800M", "", "SimCard-GEV-0", 800, 600, MonoFormats, false, false, 1500),
            new SimDevice(MV_GENTL_CAMERALINK_DEVICE, "CL0404", "SV-CL1600C", "", "SimCard-CML-0", 1600, 1200,
                ColorFormats(MvGvspPixelType.PixelType_Gvsp_BayerGB8), false, false, 0),
            new SimDevice(MV_GENTL_CXP_DEVICE, "CX0505", "SV-CX1920M", "Inspect", "SimCard-CXP-0", 1920, 1080, MonoFormats, false, true, 0),
            new SimDevice(MV_GENTL_XOF_DEVICE, "XF0606", "SV-XF1280C", "", "SimCard-XOF-0", 1280, 1024,
                ColorFormats(MvGvspPixelType.PixelType_Gvsp_BayerBG8), false, false, 0),
        };
        static readonly List<SimCard> Cards = new List<SimCard>
        {
            new SimCard("SimCard-GEV-0"), new SimCard("SimCard-CML-0"), new SimCard("SimCard-CXP-0"), new SimCard("SimCard-XOF-0"),
        };
        static readonly HashSet<IntPtr> FrameBuffers = new HashSet<IntPtr>();

        Sim target;          // the camera or card this handle was created on
        SimDevice device;    // the same as target when it is a camera
        bool opened;

        object Sync { get { Sim t = target; return t != null ? t.Sync : this; } }

        // ---------------------------------------------------------------- enumeration

        public static int MV_CC_EnumDevicesEx2_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList,
            string strManufacturerName, MV_SORT_METHOD enSortMethod)
        {
            var found = Devices.FindAll(d => (d.Layer & nTLayerType) != 0
                && (strManufacturerName == null || strManufacturerName == Manufacturer));
            if (enSortMethod == MV_SORT_METHOD.SortMethod_SerialNumber)
            {
                found.Sort((a, b) => string.CompareOrdinal(a.Serial, b.Serial));
            }
            stDevList.nDeviceNum = (uint)found.Count;
            stDevList.pDeviceInfo = new IntPtr[MaxDevices];
            for (int i = 0; i < found.Count; i++)
            {
                // Each device has one block of its own, rewritten by every enumeration.
                SimDevice d = found[i];
                lock (d.Sync)
                {
                    Marshal.StructureToPtr(d.DeviceInfo(), d.Info, false);
                }
                stDevList.pDeviceInfo[i] = d.Info;
            }
            return MV_OK;
        }

        public static object ByteToStruct(byte[] bytes, Type type)
        {
            int size = Marshal.SizeOf(type);
            IntPtr p = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(new byte[size], 0, p, size);
                if (bytes != null)
                {
                    Marshal.Copy(bytes, 0, p, Math.Min(size, bytes.Length));
                }
                return Marshal.PtrToStructure(p, type);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        static byte[] StructToBytes(object value, int size)
        {
            IntPtr p = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(new byte[size], 0, p, size);
                Marshal.StructureToPtr(value, p, false);
                var bytes = new byte[size];
                Marshal.Copy(p, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        // ---------------------------------------------------------------- devices and cards

        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo)
        {
            uint layer = stDevInfo.nTLayerType;
            string serial;
            if (layer == MV_GIGE_DEVICE || layer == MV_GENTL_GIGE_DEVICE)
                serial = ((MV_GIGE_DEVICE_INFO)ByteToStruct(stDevInfo.SpecialInfo.stGigEInfo, typeof(MV_GIGE_DEVICE_INFO))).chSerialNumber;
            else if (layer == MV_USB_DEVICE)
                serial = ((MV_USB3_DEVICE_INFO)ByteToStruct(stDevInfo.SpecialInfo.stUsb3VInfo, typeof(MV_USB3_DEVICE_INFO))).chSerialNumber;
            else
                serial = ((MV_XOF_DEVICE_INFO)ByteToStruct(stDevInfo.SpecialInfo.stXoFInfo, typeof(MV_XOF_DEVICE_INFO))).chSerialNumber;

            SimDevice found = Devices.Find(d => d.Layer == layer && d.Serial == serial);
            if (found == null)
            {
                return MV_E_PARAMETER;
            }
            target = device = found;
            opened = false;
            return MV_OK;
        }

        public int MV_CC_OpenDevice_NET()
        {
            if (device == null) return MV_E_HANDLE;
            // Opening only sets a flag: there is no connection and no access-mode check. The SDK's
            // open connects to the device and takes access to it, so unlike the SDK, two handles
            // here can open and drive the same camera at once.
            opened = true;
            return MV_OK;
        }

        /// <summary>Stops a running grab and releases the handle.</summary>
        public int MV_CC_DestroyDevice_NET()
        {
            SimDevice d = device;
            if (d == null) return MV_E_HANDLE;
            lock (d.Sync)
            {
                if (opened && d.Grabbing) d.StopGrab();
            }
            target = device = null;
            opened = false;
            return MV_OK;
        }

        /// <summary>A GigE camera's largest packet its link carries; MV_E_SUPPORT (negative) for others.</summary>
        public int MV_CC_GetOptimalPacketSize_NET()
        {
            int r = CheckDevice();
            if (r != MV_OK) return r;
            // The packet size is a fixed number per device here, while the SDK works out the
            // optimal size for the actual network link.
            return device.LinkPacketSize > 0 ? device.LinkPacketSize : MV_E_SUPPORT;
        }

        /// <summary>The ID of the capture card that hosts a GenTL camera.</summary>
        public int MV_CC_GetInterfaceID_NET(out string interfaceID)
        {
            interfaceID = null;
            int r = CheckDevice();
            if (r != MV_OK) return r;
            if (device.InterfaceID == null) return MV_E_SUPPORT;
            interfaceID = device.InterfaceID;
            return MV_OK;
        }

        public int MV_CC_CreateInterfaceByID_NET(string interfaceID)
        {
            SimCard found = Cards.Find(c => c.Id == interfaceID);
            if (found == null) return MV_E_PARAMETER;
            target = found;
            device = null;
            opened = false;
            return MV_OK;
        }

        public int MV_CC_OpenInterface_NET(string configFile)
        {
            if (!(target is SimCard)) return MV_E_HANDLE;
            // The configFile argument is ignored here, whereas the SDK configures the capture card
            // from the named file.
            opened = true;
            return MV_OK;
        }

        public int MV_CC_DestroyInterface_NET()
        {
            if (!(target is SimCard)) return MV_E_HANDLE;
            target = null;
            opened = false;
            return MV_OK;
        }

        int CheckDevice()
        {
            if (device == null) return MV_E_HANDLE;
            return opened ? MV_OK : MV_E_CALLORDER;
        }

        // ---------------------------------------------------------------- grabbing

        public int MV_CC_StartGrabbingEx_NET(uint nFlag)
        {
            int r = CheckDevice();
            if (r != MV_OK) return r;
            lock (device.Sync)
            {
                if (device.Grabbing) return MV_E_CALLORDER;
                device.Grabbing = true;
                device.FrameNumber = 0;
                device.Frames.Clear();
            }
            return MV_OK;
        }

        /// <summary>Stops the grab, drops pending frames and unlocks TLParamsLocked.</summary>
        public int MV_CC_StopGrabbing_NET()
        {
            int r = CheckDevice();
            if (r != MV_OK) return r;
            lock (device.Sync)
            {
                if (!device.Grabbing) return MV_E_CALLORDER;
                device.StopGrab();
            }
            return MV_OK;
        }

        public int MV_CC_ClearImageBuffer_NET()
        {
            int r = CheckDevice();
            if (r != MV_OK) return r;
            lock (device.Sync)
            {
                device.Frames.Clear();
            }
            return MV_OK;
        }

        /// <summary>
        /// Waits up to nMsec for a pending frame (MV_E_NODATA after that); a free-running camera
        /// (trigger off, Continuous) makes one at once. The wait releases the device's lock, so
        /// TriggerSoftware from another thread can deliver the frame.
        /// </summary>
        public int MV_CC_GetImageBuffer_NET(ref MV_FRAME_OUT pFrame, int nMsec)
        {
            int r = CheckDevice();
            if (r != MV_OK) return r;
            SimDevice d = device;
            Frame f;
            lock (d.Sync)
            {
                if (!d.Grabbing) return MV_E_CALLORDER;
                Stopwatch clock = Stopwatch.StartNew();
                while (d.Frames.Count == 0)
                {
                    if (!d.Grabbing) return MV_E_NODATA;
                    if (d.FreeRunning)
                    {
                        d.Produce();
                        break;
                    }
                    int left = nMsec - (int)clock.ElapsedMilliseconds;
                    if (left <= 0) return MV_E_NODATA;
                    Monitor.Wait(d.Sync, left);
                }
                f = d.Frames.Dequeue();
            }
            IntPtr p = Marshal.AllocHGlobal(f.Data.Length);
            Marshal.Copy(f.Data, 0, p, f.Data.Length);
            lock (FrameBuffers)
            {
                FrameBuffers.Add(p);
            }
            pFrame.pBufAddr = p;
            pFrame.stFrameInfo = new MV_FRAME_OUT_INFO_EX
            {
                nWidth = (ushort)f.Width,
                nHeight = (ushort)f.Height,
                nExtendWidth = (uint)f.Width,
                nExtendHeight = (uint)f.Height,
                enPixelType = f.PixelType,
                nFrameNum = f.Number,
                nFrameLen = (uint)f.Data.Length,
            };
            return MV_OK;
        }

        public int MV_CC_FreeImageBuffer_NET(ref MV_FRAME_OUT pFrame)
        {
            lock (FrameBuffers)
            {
                if (!FrameBuffers.Remove(pFrame.pBufAddr)) return MV_E_PARAMETER;
            }
            Marshal.FreeHGlobal(pFrame.pBufAddr);
            pFrame.pBufAddr = IntPtr.Zero;
            return MV_OK;
        }

        // ---------------------------------------------------------------- HB and conversion

        /// <summary>Unpacks the stand-in's HB container: a 16-byte header, then the raw frame.</summary>
        public int MV_CC_HB_Decode_NET(ref MV_CC_HB_DECODE_PARAM pstDecodeParam)
        {
            IntPtr src = pstDecodeParam.pSrcBuf;
            if (src == IntPtr.Zero || pstDecodeParam.pDstBuf == IntPtr.Zero || pstDecodeParam.nSrcLen < HBHeaderSize
                || Marshal.ReadInt32(src) != HBMagic)
            {
                return MV_E_PARAMETER;
            }
            // The SDK's HB decode decompresses HB-compressed camera data. Here the bytes after the
            // 16-byte header are copied unchanged, so the output is always nSrcLen minus 16 bytes
            // long; for example, a 1920x1080 Mono8 frame arrives as 2073616 bytes and decodes to
            // 2073600.
            uint rawLen = pstDecodeParam.nSrcLen - HBHeaderSize;
            pstDecodeParam.nDstBufLen = rawLen;
            if (pstDecodeParam.nDstBufSize < rawLen) return MV_E_BUFOVER;

            var raw = new byte[rawLen];
            Marshal.Copy(src + HBHeaderSize, raw, 0, raw.Length);
            Marshal.Copy(raw, 0, pstDecodeParam.pDstBuf, raw.Length);
            pstDecodeParam.nWidth = (uint)Marshal.ReadInt32(src, 4);
            pstDecodeParam.nHeight = (uint)Marshal.ReadInt32(src, 8);
            pstDecodeParam.enDstPixelType = (MvGvspPixelType)Marshal.ReadInt32(src, 12);
            return MV_OK;
        }

        static readonly MvGvspPixelType[] ConvertSources =
        {
            MvGvspPixelType.PixelType_Gvsp_Mono8, MvGvspPixelType.PixelType_Gvsp_Mono12,
            MvGvspPixelType.PixelType_Gvsp_BayerGR8, MvGvspPixelType.PixelType_Gvsp_BayerRG8,
            MvGvspPixelType.PixelType_Gvsp_BayerGB8, MvGvspPixelType.PixelType_Gvsp_BayerBG8,
            MvGvspPixelType.PixelType_Gvsp_RGB8_Packed, MvGvspPixelType.PixelType_Gvsp_BGR8_Packed,
        };

        /// <summary>
        /// Converts the formats the cameras produce (Mono8, Mono12, 8-bit Bayer, RGB8, BGR8) to
        /// Mono8, RGB8_Packed or BGR8_Packed. Bayer is demosaiced per 2x2 cell.
        /// </summary>
        public int MV_CC_ConvertPixelTypeEx_NET(ref MV_CC_PIXEL_CONVERT_PARAM_EX pstCvtParam)
        {
            MvGvspPixelType srcType = pstCvtParam.enSrcPixelType, dstType = pstCvtParam.enDstPixelType;
            int dstBpp = dstType == MvGvspPixelType.PixelType_Gvsp_Mono8 ? 1
                : dstType == MvGvspPixelType.PixelType_Gvsp_RGB8_Packed || dstType == MvGvspPixelType.PixelType_Gvsp_BGR8_Packed ? 3 : 0;
            // Only the eight source types listed above and three target types are accepted; any
            // other pair gives MV_E_SUPPORT here, while the SDK converts many more formats, such
            // as 10- and 12-bit Bayer and YUV.
            if (Array.IndexOf(ConvertSources, srcType) < 0 || dstBpp == 0) return MV_E_SUPPORT;

            int w = (int)pstCvtParam.nWidth, h = (int)pstCvtParam.nHeight, srcBpp = BytesPerPixel(srcType);
            if (pstCvtParam.pSrcData == IntPtr.Zero || pstCvtParam.pDstBuffer == IntPtr.Zero || w <= 0 || h <= 0
                || pstCvtParam.nSrcDataLen < (uint)(w * h * srcBpp))
            {
                return MV_E_PARAMETER;
            }
            pstCvtParam.nDstLen = (uint)(w * h * dstBpp);
            if (pstCvtParam.nDstBufferSize < pstCvtParam.nDstLen) return MV_E_BUFOVER;

            var src = new byte[w * h * srcBpp];
            var dst = new byte[w * h * dstBpp];
            Marshal.Copy(pstCvtParam.pSrcData, src, 0, src.Length);
            string cfa = BayerPattern(srcType);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int r, g, b, i = y * w + x;
                    if (cfa != null)
                    {
                        // The colours of the 2x2 cell that holds the pixel (clamped at odd edges).
                        r = g = b = 0;
                        for (int cy = y & ~1; cy <= (y | 1); cy++)
                        {
                            for (int cx = x & ~1; cx <= (x | 1); cx++)
                            {
                                int yy = Math.Min(cy, h - 1), xx = Math.Min(cx, w - 1), v = src[yy * w + xx];
                                char c = cfa[(yy & 1) * 2 + (xx & 1)];
                                if (c == 'R') r = v; else if (c == 'B') b = v; else g += v;
                            }
                        }
                        g /= 2;
                    }
                    else if (srcType == MvGvspPixelType.PixelType_Gvsp_Mono8)
                    {
                        r = g = b = src[i];
                    }
                    else if (srcType == MvGvspPixelType.PixelType_Gvsp_Mono12)
                    {
                        r = g = b = ((src[2 * i] | src[2 * i + 1] << 8) & 0xFFF) >> 4;
                    }
                    else if (srcType == MvGvspPixelType.PixelType_Gvsp_RGB8_Packed)
                    {
                        r = src[3 * i]; g = src[3 * i + 1]; b = src[3 * i + 2];
                    }
                    else
                    {
                        b = src[3 * i]; g = src[3 * i + 1]; r = src[3 * i + 2];
                    }

                    if (dstBpp == 1)
                    {
                        dst[i] = (byte)((r * 77 + g * 150 + b * 29) >> 8);
                    }
                    else if (dstType == MvGvspPixelType.PixelType_Gvsp_RGB8_Packed)
                    {
                        dst[3 * i] = (byte)r; dst[3 * i + 1] = (byte)g; dst[3 * i + 2] = (byte)b;
                    }
                    else
                    {
                        dst[3 * i] = (byte)b; dst[3 * i + 1] = (byte)g; dst[3 * i + 2] = (byte)r;
                    }
                }
            }
            Marshal.Copy(dst, 0, pstCvtParam.pDstBuffer, dst.Length);
            return MV_OK;
        }

        static int BytesPerPixel(MvGvspPixelType type)
        {
            return (int)((((uint)type >> 16 & 0xFF) + 7) / 8);
        }

        /// <summary>The colours of the top-left 2x2 cell, or null for a non-Bayer type.</summary>
        static string BayerPattern(MvGvspPixelType type)
        {
            switch (type)
            {
                case MvGvspPixelType.PixelType_Gvsp_BayerRG8: return "RGGB";
                case MvGvspPixelType.PixelType_Gvsp_BayerGB8: return "GBRG";
                case MvGvspPixelType.PixelType_Gvsp_BayerGR8: return "GRBG";
                case MvGvspPixelType.PixelType_Gvsp_BayerBG8: return "BGGR";
                default: return null;
            }
        }

        // ---------------------------------------------------------------- feature nodes

        /// <summary>
        /// Finds a node of the opened camera or card, of the given type unless type is null. The
        /// caller holds Sync. Unknown names and wrong types give MV_E_GC_GENERIC.
        /// </summary>
        int Find(string name, MV_XML_InterfaceType? type, out Node n)
        {
            n = null;
            if (target == null) return MV_E_HANDLE;
            if (!opened) return MV_E_CALLORDER;
            if (name == null) return MV_E_PARAMETER;
            if (!target.Nodes.TryGetValue(name, out n) || (type != null && n.Type != type))
            {
                n = null;
                return MV_E_GC_GENERIC;
            }
            return MV_OK;
        }

        /// <summary>Like Find, and refuses a node the rules make read-only with MV_E_GC_ACCESS.</summary>
        int FindWritable(string name, MV_XML_InterfaceType type, out Node n)
        {
            int r = Find(name, type, out n);
            if (r != MV_OK) return r;
            MV_XML_AccessMode mode = target.Access(n);
            return mode == MV_XML_AccessMode.AM_RW || mode == MV_XML_AccessMode.AM_WO ? MV_OK : MV_E_GC_ACCESS;
        }

        public int MV_CC_GetIntValueEx_NET(string strKey, ref MVCC_INTVALUE_EX pstValue)
        {
            lock (Sync)
            {
                Node n;
                int r = Find(strKey, MV_XML_InterfaceType.IFT_IInteger, out n);
                if (r != MV_OK) return r;
                long min, max;
                target.IntRange(n, out min, out max);
                pstValue.nCurValue = target.IntValue(n);
                pstValue.nMin = min;
                pstValue.nMax = max;
                pstValue.nInc = n.Inc;
                return MV_OK;
            }
        }

        public int MV_CC_SetIntValueEx_NET(string strKey, long nValue)
        {
            lock (Sync)
            {
                Node n;
                int r = FindWritable(strKey, MV_XML_InterfaceType.IFT_IInteger, out n);
                if (r != MV_OK) return r;
                long min, max;
                target.IntRange(n, out min, out max);
                if (nValue < min || nValue > max || (nValue - min) % n.Inc != 0) return MV_E_PARAMETER;
                n.Int = nValue;
                return MV_OK;
            }
        }

        public int MV_CC_GetEnumValue_NET(string strKey, ref MVCC_ENUMVALUE pstValue)
        {
            lock (Sync)
            {
                Node n;
                int r = Find(strKey, MV_XML_InterfaceType.IFT_IEnumeration, out n);
                if (r != MV_OK) return r;
                pstValue.nCurValue = n.Enum;
                pstValue.nSupportedNum = (uint)n.Values.Count;
                pstValue.nSupportValue = new uint[MaxEnumEntries];
                n.Values.CopyTo(pstValue.nSupportValue);
                return MV_OK;
            }
        }

        public int MV_CC_SetEnumValue_NET(string strKey, uint nValue)
        {
            lock (Sync)
            {
                Node n;
                int r = FindWritable(strKey, MV_XML_InterfaceType.IFT_IEnumeration, out n);
                if (r != MV_OK) return r;
                if (!n.Values.Contains(nValue)) return MV_E_PARAMETER;
                n.Enum = nValue;
                target.EnumChanged(n);
                return MV_OK;
            }
        }

        public int MV_CC_SetEnumValueByString_NET(string strKey, string sValue)
        {
            lock (Sync)
            {
                Node n;
                int r = FindWritable(strKey, MV_XML_InterfaceType.IFT_IEnumeration, out n);
                if (r != MV_OK) return r;
                int index = n.Symbols.IndexOf(sValue);
                if (index < 0) return MV_E_PARAMETER;
                n.Enum = n.Values[index];
                target.EnumChanged(n);
                return MV_OK;
            }
        }

        public int MV_CC_GetEnumEntrySymbolic_NET(string strKey, ref MVCC_ENUMENTRY pstEnumEntry)
        {
            lock (Sync)
            {
                Node n;
                int r = Find(strKey, MV_XML_InterfaceType.IFT_IEnumeration, out n);
                if (r != MV_OK) return r;
                string symbol = n.Symbol(pstEnumEntry.nValue);
                if (symbol == null) return MV_E_PARAMETER;
                pstEnumEntry.chSymbolic = new byte[NameSize];
                Encoding.ASCII.GetBytes(symbol, 0, symbol.Length, pstEnumEntry.chSymbolic, 0);
                return MV_OK;
            }
        }

        public int MV_CC_GetFloatValue_NET(string strKey, ref MVCC_FLOATVALUE pstValue)
        {
            lock (Sync)
            {
                Node n;
                int r = Find(strKey, MV_XML_InterfaceType.IFT_IFloat, out n);
                if (r != MV_OK) return r;
                pstValue.fCurValue = n.Float;
                pstValue.fMin = n.FloatMin;
                pstValue.fMax = n.FloatMax;
                return MV_OK;
            }
        }

        public int MV_CC_SetFloatValue_NET(string strKey, float fValue)
        {
            lock (Sync)
            {
                Node n;
                int r = FindWritable(strKey, MV_XML_InterfaceType.IFT_IFloat, out n);
                if (r != MV_OK) return r;
                if (!(fValue >= n.FloatMin && fValue <= n.FloatMax)) return MV_E_PARAMETER;
                n.Float = fValue;
                return MV_OK;
            }
        }

        public int MV_CC_GetBoolValue_NET(string strKey, ref bool pbValue)
        {
            lock (Sync)
            {
                Node n;
                int r = Find(strKey, MV_XML_InterfaceType.IFT_IBoolean, out n);
                if (r != MV_OK) return r;
                pbValue = n.Bool;
                return MV_OK;
            }
        }

        public int MV_CC_SetBoolValue_NET(string strKey, bool bValue)
        {
            lock (Sync)
            {
                Node n;
                int r = FindWritable(strKey, MV_XML_InterfaceType.IFT_IBoolean, out n);
                if (r != MV_OK) return r;
                n.Bool = bValue;
                return MV_OK;
            }
        }

        public int MV_CC_GetStringValue_NET(string strKey, ref MVCC_STRINGVALUE pstValue)
        {
            lock (Sync)
            {
                Node n;
                int r = Find(strKey, MV_XML_InterfaceType.IFT_IString, out n);
                if (r != MV_OK) return r;
                pstValue.chCurValue = n.Str;
                pstValue.nMaxLength = NameSize - 1;
                return MV_OK;
            }
        }

        public int MV_CC_SetStringValue_NET(string strKey, string strValue)
        {
            lock (Sync)
            {
                Node n;
                int r = FindWritable(strKey, MV_XML_InterfaceType.IFT_IString, out n);
                if (r != MV_OK) return r;
                if (strValue == null || strValue.Length > NameSize - 1) return MV_E_PARAMETER;
                n.Str = strValue;
                return MV_OK;
            }
        }

        public int MV_CC_SetCommandValue_NET(string strKey)
        {
            lock (Sync)
            {
                Node n;
                int r = FindWritable(strKey, MV_XML_InterfaceType.IFT_ICommand, out n);
                if (r != MV_OK) return r;
                target.Execute(n);
                return MV_OK;
            }
        }

        /// <summary>Nothing is cached here, so there is nothing to drop.</summary>
        public int MV_CC_InvalidateNodes_NET()
        {
            if (target == null) return MV_E_HANDLE;
            return opened ? MV_OK : MV_E_CALLORDER;
        }

        // ---------------------------------------------------------------- feature tree

        public int MV_XML_GetRootNode_NET(ref MV_XML_NODE_FEATURE pstNode)
        {
            lock (Sync)
            {
                Node n;
                int r = Find("Root", MV_XML_InterfaceType.IFT_ICategory, out n);
                if (r != MV_OK) return r;
                pstNode.enType = n.Type;
                pstNode.strName = n.Name;
                return MV_OK;
            }
        }

        /// <summary>Writes an MV_XML_NODES_LIST with the category's children into the buffer.</summary>
        public int MV_XML_GetChildren_NET(ref MV_XML_NODE_FEATURE pstNode, IntPtr pstNodesList)
        {
            lock (Sync)
            {
                if (pstNodesList == IntPtr.Zero) return MV_E_PARAMETER;
                Node n;
                int r = Find(pstNode.strName, MV_XML_InterfaceType.IFT_ICategory, out n);
                if (r != MV_OK) return r;
                var list = new MV_XML_NODES_LIST
                {
                    nNodeNum = (uint)n.Children.Count,
                    stNodes = new MV_XML_NODE_FEATURE[MaxNodes],
                };
                for (int i = 0; i < n.Children.Count; i++)
                {
                    list.stNodes[i].enType = n.Children[i].Type;
                    list.stNodes[i].strName = n.Children[i].Name;
                }
                Marshal.StructureToPtr(list, pstNodesList, false);
                return MV_OK;
            }
        }

        /// <summary>
        /// Writes the feature struct of the node's type into the buffer. The node's enType must be
        /// its real type, since the caller sized the buffer for that struct.
        /// </summary>
        public int MV_XML_GetNodeFeature_NET(ref MV_XML_NODE_FEATURE pstNode, IntPtr pstFeature)
        {
            lock (Sync)
            {
                if (pstFeature == IntPtr.Zero) return MV_E_PARAMETER;
                Node n;
                int r = Find(pstNode.strName, pstNode.enType, out n);
                if (r != MV_OK) return r;
                MV_XML_AccessMode mode = target.Access(n);
                switch (n.Type)
                {
                    case MV_XML_InterfaceType.IFT_IInteger:
                        long min, max;
                        target.IntRange(n, out min, out max);
                        Marshal.StructureToPtr(new MV_XML_FEATURE_Integer
                        {
                            strName = n.Name, enAccessMode = mode, nValue = target.IntValue(n),
                            nMinValue = min, nMaxValue = max, nIncrement = n.Inc,
                        }, pstFeature, false);
                        break;
                    case MV_XML_InterfaceType.IFT_IFloat:
                        Marshal.StructureToPtr(new MV_XML_FEATURE_Float
                        {
                            strName = n.Name, enAccessMode = mode, dfValue = n.Float, dfMinValue = n.FloatMin, dfMaxValue = n.FloatMax,
                        }, pstFeature, false);
                        break;
                    case MV_XML_InterfaceType.IFT_IString:
                        Marshal.StructureToPtr(new MV_XML_FEATURE_String { strName = n.Name, enAccessMode = mode, strValue = n.Str }, pstFeature, false);
                        break;
                    case MV_XML_InterfaceType.IFT_ICommand:
                        Marshal.StructureToPtr(new MV_XML_FEATURE_Command { strName = n.Name, enAccessMode = mode }, pstFeature, false);
                        break;
                    case MV_XML_InterfaceType.IFT_IEnumeration:
                        var feature = new MV_XML_FEATURE_Enumeration
                        {
                            strName = n.Name,
                            enAccessMode = mode,
                            strCurrentSymbolic = n.Symbol(n.Enum),
                            nSymbolicNum = n.Symbols.Count,
                            strSymbolic = new MV_XML_SYMBOLIC[MaxEnumEntries],
                        };
                        for (int i = 0; i < n.Symbols.Count; i++)
                        {
                            feature.strSymbolic[i].str = n.Symbols[i];
                        }
                        Marshal.StructureToPtr(feature, pstFeature, false);
                        break;
                    default:
                        return MV_E_SUPPORT;
                }
                return MV_OK;
            }
        }

        public int MV_XML_GetNodeInterfaceType_NET(string pstrName, ref MV_XML_InterfaceType pInterfaceType)
        {
            lock (Sync)
            {
                Node n;
                int r = Find(pstrName, null, out n);
                if (r != MV_OK) return r;
                pInterfaceType = n.Type;
                return MV_OK;
            }
        }

        public int MV_XML_GetNodeAccessMode_NET(string pstrName, ref MV_XML_AccessMode pAccessMode)
        {
            lock (Sync)
            {
                Node n;
                int r = Find(pstrName, null, out n);
                if (r != MV_OK) return r;
                pAccessMode = target.Access(n);
                return MV_OK;
            }
        }

        // ---------------------------------------------------------------- the simulation

        class Node
        {
            public string Name;
            public MV_XML_InterfaceType Type;
            public bool ReadOnly;
            public readonly List<Node> Children = new List<Node>();
            public long Int, Min, Max, Inc = 1;
            public float Float, FloatMin, FloatMax;
            public string Str = "";
            public bool Bool;
            public uint Enum;
            public readonly List<string> Symbols = new List<string>();
            public readonly List<uint> Values = new List<uint>();

            public string Symbol(uint value)
            {
                int index = Values.IndexOf(value);
                return index < 0 ? null : Symbols[index];
            }
        }

        /// <summary>A camera's or a card's feature nodes, with the rules a camera adds.</summary>
        class Sim
        {
            public readonly object Sync = new object();
            public readonly Node Root;
            public readonly Dictionary<string, Node> Nodes = new Dictionary<string, Node>();

            public Sim()
            {
                Root = new Node { Name = "Root", Type = MV_XML_InterfaceType.IFT_ICategory };
                Nodes.Add(Root.Name, Root);
            }

            Node Add(Node parent, string name, MV_XML_InterfaceType type, bool readOnly = false)
            {
                var n = new Node { Name = name, Type = type, ReadOnly = readOnly };
                parent.Children.Add(n);
                Nodes.Add(name, n);
                return n;
            }

            protected Node AddCategory(Node parent, string name) { return Add(parent, name, MV_XML_InterfaceType.IFT_ICategory, true); }
            protected void AddCommand(Node parent, string name) { Add(parent, name, MV_XML_InterfaceType.IFT_ICommand); }
            protected void AddBool(Node parent, string name, bool value) { Add(parent, name, MV_XML_InterfaceType.IFT_IBoolean).Bool = value; }
            protected void AddString(Node parent, string name, string value, bool readOnly)
            {
                Add(parent, name, MV_XML_InterfaceType.IFT_IString, readOnly).Str = value;
            }

            protected void AddInteger(Node parent, string name, long value, long min, long max, long inc, bool readOnly = false)
            {
                Node n = Add(parent, name, MV_XML_InterfaceType.IFT_IInteger, readOnly);
                n.Int = value; n.Min = min; n.Max = max; n.Inc = inc;
            }

            protected void AddFloat(Node parent, string name, float value, float min, float max)
            {
                Node n = Add(parent, name, MV_XML_InterfaceType.IFT_IFloat);
                n.Float = value; n.FloatMin = min; n.FloatMax = max;
            }

            /// <summary>entries reads "Symbol=value,Symbol=value"; current is a symbol (default: the first).</summary>
            protected void AddEnum(Node parent, string name, string entries, string current = null)
            {
                Node n = Add(parent, name, MV_XML_InterfaceType.IFT_IEnumeration);
                foreach (string entry in entries.Split(','))
                {
                    string[] parts = entry.Split('=');
                    n.Symbols.Add(parts[0]);
                    n.Values.Add(uint.Parse(parts[1]));
                }
                n.Enum = n.Values[current == null ? 0 : n.Symbols.IndexOf(current)];
            }

            public virtual MV_XML_AccessMode Access(Node n)
            {
                if (n.Type == MV_XML_InterfaceType.IFT_ICommand) return MV_XML_AccessMode.AM_WO;
                return n.ReadOnly ? MV_XML_AccessMode.AM_RO : MV_XML_AccessMode.AM_RW;
            }

            public virtual long IntValue(Node n) { return n.Int; }

            public virtual void IntRange(Node n, out long min, out long max)
            {
                min = n.Min;
                max = n.Max;
            }

            public virtual void EnumChanged(Node n) { }

            public virtual void Execute(Node n) { }
        }

        class SimCard : Sim
        {
            public readonly string Id;

            public SimCard(string id)
            {
                Id = id;
                Node c = AddCategory(Root, "InterfaceControl");
                AddString(c, "InterfaceID", id, true);
                AddString(c, "UserDefinedName", "", false);
                AddInteger(c, "StreamBufferCount", 8, 1, 64, 1);
                AddEnum(c, "CameraType", "AreaScan=0,LineScan=1");
                AddBool(c, "StatisticsEnable", false);
                AddCommand(c, "StatisticsReset");
            }
        }

        class Frame
        {
            public byte[] Data;
            public int Width, Height;
            public MvGvspPixelType PixelType;
            public uint Number;
        }

        class SimDevice : Sim
        {
            // Refused while TLParamsLocked is 1: the writes that change the payload.
            static readonly string[] LockedNodes = { "Width", "Height", "OffsetX", "OffsetY", "PixelFormat", "ImageCompressionMode" };

            public readonly uint Layer;
            public readonly string Serial, Model, InterfaceID;
            public readonly int SensorWidth, SensorHeight, LinkPacketSize;
            public readonly IntPtr Info;   // this device's info block, owned by the stand-in
            public bool Grabbing;
            public uint FrameNumber;
            public readonly Queue<Frame> Frames = new Queue<Frame>();

            public SimDevice(uint layer, string serial, string model, string userID, string interfaceID,
                int sensorWidth, int sensorHeight, MvGvspPixelType[] pixelFormats, bool preampGain, bool hb, int linkPacketSize)
            {
                Layer = layer; Serial = serial; Model = model; InterfaceID = interfaceID;
                SensorWidth = sensorWidth; SensorHeight = sensorHeight; LinkPacketSize = linkPacketSize;
                Info = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MV_CC_DEVICE_INFO)));

                Node dc = AddCategory(Root, "DeviceControl");
                AddString(dc, "DeviceUserID", userID, false);
                AddString(dc, "DeviceSerialNumber", serial, true);
                AddString(dc, "DeviceModelName", model, true);

                Node image = AddCategory(Root, "ImageFormatControl");
                AddInteger(image, "Width", sensorWidth, 64, sensorWidth, 8);
                AddInteger(image, "Height", sensorHeight, 64, sensorHeight, 8);
                AddInteger(image, "OffsetX", 0, 0, 0, 8);
                AddInteger(image, "OffsetY", 0, 0, 0, 8);
                var formats = new List<string>();
                foreach (MvGvspPixelType f in pixelFormats)
                {
                    formats.Add(f.ToString().Replace("PixelType_Gvsp_", "").Replace("_", "") + "=" + (uint)f);
                }
                AddEnum(image, "PixelFormat", string.Join(",", formats));
                if (hb)
                {
                    AddEnum(image, "ImageCompressionMode", "Off=0,HB=2", "HB");
                }

                Node acq = AddCategory(Root, "AcquisitionControl");
                AddEnum(acq, "AcquisitionMode", "SingleFrame=0,Continuous=2", "Continuous");
                AddCommand(acq, "AcquisitionStart");
                AddEnum(acq, "TriggerSelector", "FrameStart=0");
                AddEnum(acq, "TriggerMode", "Off=0,On=1");
                AddEnum(acq, "TriggerSource", "Line0=0,Line1=1,Software=7");
                AddEnum(acq, "TriggerActivation", "RisingEdge=0,FallingEdge=1,AnyEdge=4");
                AddCommand(acq, "TriggerSoftware");
                AddEnum(acq, "ExposureAuto", "Off=0,Once=1,Continuous=2");
                AddFloat(acq, "ExposureTime", 10000, 20, 1000000);

                Node analog = AddCategory(Root, "AnalogControl");
                if (preampGain)
                    AddEnum(analog, "PreampGain", "Gain1x=1,Gain2x=2,Gain4x=4");
                else
                    AddFloat(analog, "Gain", 0, 0, 20);

                Node tl = AddCategory(Root, "TransportLayerControl");
                AddInteger(tl, "PayloadSize", 0, 0, 0, 1, true);
                AddInteger(tl, "TLParamsLocked", 0, 0, 1, 1);
                if (linkPacketSize > 0)
                {
                    AddInteger(AddCategory(tl, "GigEVision"), "GevSCPSPacketSize", 1500, 576, 9000, 4);
                }

                AddEnum(AddCategory(Root, "EventControl"), "EventNotification", "Off=0,On=1");
            }

            long Value(string name) { return Nodes[name].Int; }
            MvGvspPixelType PixelFormat { get { return (MvGvspPixelType)Nodes["PixelFormat"].Enum; } }
            bool HB { get { Node n; return Nodes.TryGetValue("ImageCompressionMode", out n) && n.Enum == 2; } }
            bool TriggerOn { get { return Nodes["TriggerMode"].Enum == 1; } }
            public bool FreeRunning { get { return !TriggerOn && Nodes["AcquisitionMode"].Enum == 2; } }

            public MV_CC_DEVICE_INFO DeviceInfo()
            {
                string user = Nodes["DeviceUserID"].Str;
                object view;
                if (Layer == MV_GIGE_DEVICE || Layer == MV_GENTL_GIGE_DEVICE)
                    view = new MV_GIGE_DEVICE_INFO { chUserDefinedName = user, chSerialNumber = Serial, chManufacturerName = Manufacturer, chModelName = Model };
                else if (Layer == MV_USB_DEVICE)
                    view = new MV_USB3_DEVICE_INFO { chUserDefinedName = user, chSerialNumber = Serial, chManufacturerName = Manufacturer, chModelName = Model };
                else
                    view = new MV_XOF_DEVICE_INFO
                    {
                        chInterfaceID = InterfaceID, chUserDefinedName = user, chSerialNumber = Serial,
                        chManufacturerInfo = Manufacturer, chModelName = Model,
                    };
                return new MV_CC_DEVICE_INFO { nTLayerType = Layer, SpecialInfo = new SPECIAL_INFO { Block = StructToBytes(view, InfoBlockSize) } };
            }

            public override MV_XML_AccessMode Access(Node n)
            {
                if (Value("TLParamsLocked") == 1 && Array.IndexOf(LockedNodes, n.Name) >= 0) return MV_XML_AccessMode.AM_RO;
                if (n.Name == "ExposureTime" && Nodes["ExposureAuto"].Enum != 0) return MV_XML_AccessMode.AM_RO;
                return base.Access(n);
            }

            public override long IntValue(Node n)
            {
                if (n.Name != "PayloadSize") return n.Int;
                return Value("Width") * Value("Height") * BytesPerPixel(PixelFormat) + (HB ? HBHeaderSize : 0);
            }

            /// <summary>The region must stay on the sensor: each size's maximum depends on its offset.</summary>
            public override void IntRange(Node n, out long min, out long max)
            {
                base.IntRange(n, out min, out max);
                switch (n.Name)
                {
                    case "Width": max = SensorWidth - Value("OffsetX"); break;
                    case "OffsetX": max = SensorWidth - Value("Width"); break;
                    case "Height": max = SensorHeight - Value("OffsetY"); break;
                    case "OffsetY": max = SensorHeight - Value("Height"); break;
                    case "PayloadSize": min = max = IntValue(n); break;
                }
            }

            /// <summary>ExposureAuto Once adjusts once and is back to Off at once.</summary>
            public override void EnumChanged(Node n)
            {
                // Setting Once leaves ExposureTime untouched and returns to Off within this same
                // call. On a real camera, Once first adjusts the exposure over some frames and
                // only then returns to Off.
                if (n.Name == "ExposureAuto" && n.Enum == 1) n.Enum = 0;
            }

            /// <summary>
            /// While grabbing: AcquisitionStart makes a frame with the trigger off in SingleFrame
            /// mode; TriggerSoftware makes one with the trigger on and source Software.
            /// </summary>
            public override void Execute(Node n)
            {
                if (!Grabbing) return;
                if (n.Name == "AcquisitionStart" && !TriggerOn && Nodes["AcquisitionMode"].Enum == 0)
                    Produce();
                else if (n.Name == "TriggerSoftware" && TriggerOn && Nodes["TriggerSource"].Symbol(Nodes["TriggerSource"].Enum) == "Software")
                    Produce();
            }

            public void StopGrab()
            {
                Grabbing = false;
                Frames.Clear();
                Nodes["TLParamsLocked"].Int = 0;
                Monitor.PulseAll(Sync);
            }

            /// <summary>
            /// Queues one frame computed from the sensor position (sx, sy), offsets included, and
            /// the frame number n: Mono8 = (sx + sy + n) mod 256, Mono12 = (sx + sy + n) mod 4096
            /// (16-bit little-endian); colour R = (sx + n), G = (sy + n), B = (sx + sy + n), each
            /// mod 256, in the format's byte order; Bayer keeps the site's colour. With HB on, the
            /// frame is wrapped in the HB container. The caller holds Sync.
            /// </summary>
            public void Produce()
            {
                int w = (int)Value("Width"), h = (int)Value("Height"), ox = (int)Value("OffsetX"), oy = (int)Value("OffsetY");
                MvGvspPixelType type = PixelFormat;
                int bpp = BytesPerPixel(type), header = HB ? HBHeaderSize : 0;
                uint number = FrameNumber++;
                string cfa = BayerPattern(type);
                var data = new byte[header + w * h * bpp];
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        int sx = ox + x, sy = oy + y, i = header + (y * w + x) * bpp;
                        int r = (int)((sx + number) & 0xFF), g = (int)((sy + number) & 0xFF), b = (int)((sx + sy + number) & 0xFF);
                        if (type == MvGvspPixelType.PixelType_Gvsp_Mono8)
                        {
                            data[i] = (byte)b;
                        }
                        else if (type == MvGvspPixelType.PixelType_Gvsp_Mono12)
                        {
                            int v = (int)((sx + sy + number) & 0xFFF);
                            data[i] = (byte)v;
                            data[i + 1] = (byte)(v >> 8);
                        }
                        else if (type == MvGvspPixelType.PixelType_Gvsp_RGB8_Packed)
                        {
                            data[i] = (byte)r; data[i + 1] = (byte)g; data[i + 2] = (byte)b;
                        }
                        else if (type == MvGvspPixelType.PixelType_Gvsp_BGR8_Packed)
                        {
                            data[i] = (byte)b; data[i + 1] = (byte)g; data[i + 2] = (byte)r;
                        }
                        else
                        {
                            char c = cfa[(sy & 1) * 2 + (sx & 1)];
                            data[i] = (byte)(c == 'R' ? r : c == 'B' ? b : g);
                        }
                    }
                }
                if (header > 0)
                {
                    BitConverter.GetBytes(HBMagic).CopyTo(data, 0);
                    BitConverter.GetBytes(w).CopyTo(data, 4);
                    BitConverter.GetBytes(h).CopyTo(data, 8);
                    BitConverter.GetBytes((int)type).CopyTo(data, 12);
                }
                Frames.Enqueue(new Frame { Data = data, Width = w, Height = h, PixelType = type, Number = number });
                Monitor.PulseAll(Sync);
            }
        }
    }
}

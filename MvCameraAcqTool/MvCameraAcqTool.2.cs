/*
 * Wraps a MvCamCtrl.NET camera as a VisionPro tool that grabs one frame per run and exposes it as
 * a grey or colour CogImage. When m_MyCamera has no handle, InternalRun looks up the stored serial
 * number with EnumDeivce and opens that camera with OpenDevice; it then starts an acquisition and
 * calls GetOneFrame. GetOneFrame borrows the SDK's frame buffer and passes it to ProcessFrame.
 * ProcessFrame may decode the frame first. It turns colour formats into RGB and then into a BMP
 * that becomes a CogImage24PlanarColor, and it wraps mono formats as CogImage8Grey after any Mono8
 * conversion. The result lands in _InputImageRgb24 or _InputImageGrey8, with _IsColor telling
 * which one is current, and InternalRun and both record methods read it from there. Grown, pinned
 * byte buffers are kept from frame to frame and released in Dispose, while CloseDevice stops
 * grabbing and destroys the device.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Cognex.VisionPro;
using Cognex.VisionPro.Implementation;
using System.Collections.Generic;

using MvCamCtrl.NET;
using System.Runtime.InteropServices;

using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;

namespace MvCameraAcqTool
{
    /// <summary>
    /// Editor binds MvVPCameraToolEditV2 as the tool's edit control. The terminal attributes
    /// declare the default input terminals, by name, at indices 0 to 9, and the output terminals at
    /// 0 and 1.
    /// </summary>
    [Serializable]
    [Editor(typeof(MvVPCameraToolEditV2), typeof(System.Windows.Forms.Control))]
    [DesignerCategory("")]
    //Input Terminals
    [CogDefaultToolInputTerminal(0, "InputImage", "InputImage")]
    [CogDefaultToolInputTerminal(1, "AnalogGain", "AnalogGain")]
    [CogDefaultToolInputTerminal(2, "AutoExposure", "AutoExposure")]
    [CogDefaultToolInputTerminal(3, "CameraName", "CameraName")]
    [CogDefaultToolInputTerminal(4, "CameraSn", "CameraSn")]
    [CogDefaultToolInputTerminal(5, "CameraTriggerMode", "CameraTriggerMode")]
    [CogDefaultToolInputTerminal(6, "ExposureTime", "ExposureTime")]
    [CogDefaultToolInputTerminal(7, "InitMethod", "InitMethod")]
    [CogDefaultToolInputTerminal(8, "OutIOOMode", "OutIOOMode")]
    [CogDefaultToolInputTerminal(9, "OutIOOState", "OutIOOState")]

    //Output Terminals
    [CogDefaultToolOutputTerminal(0, "CameraHandle", "CameraHandle")]
    [CogDefaultToolOutputTerminal(1, "OutputImage", "OutputImage")]
    public class MvCameraAcqTool : CogToolBase
    {
        #region Constants
        // state flags
        private const long Sf0 = 32L;
        /// <summary>
        /// Each flag is Sf0 shifted one bit further: SfCopyTwice is 32, SfInputImage 64,
        /// SfInputImageRgb24 128, SfOutputImage 256, SfOutputImageGray8 512 and SfOutputImageRgb24
        /// 1024. Because they are distinct bits they can be OR-ed, as InternalRun and ProcessFrame
        /// do when they raise OnChanged.
        /// </summary>
        public const long SfCopyTwice = Sf0<<0;
        public const long SfInputImage = Sf0<<1;
        public const long SfInputImageRgb24 = Sf0<<2;
        public const long SfOutputImage = Sf0<<3;
        public const long SfOutputImageGray8 = Sf0<<4;
        public const long SfOutputImageRgb24 = Sf0<<5;
        /// <summary>
        /// SfNextSf is 32 &lt;&lt; 6 = 2048, the first bit past the flags declared above, and it is
        /// visible to derived classes.
        /// </summary>
        protected const long SfNextSf = Sf0<<6;
        #endregion Constants

        #region Member variables

        // serializable persistent state, i.e. don't need to Dispose
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.InputImages)]
        CogImage8Grey _InputImageGrey8;

        /// <summary>
        /// Holds the latest colour frame. When ProcessFrame stores a frame it fills one of the two
        /// input fields and sets the other to null, so after a stored frame only the field that
        /// _IsColor selects is non-null.
        /// </summary>
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.OutputImages)]
        CogImage24PlanarColor _InputImageRgb24;

        /// <summary>
        /// InternalRun sets this to the current input image or, with CopyTwice, to a copy of it. A
        /// run whose frame fails returns before this assignment, so the previous image stays in
        /// place.
        /// </summary>
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.OutputImages)]
        ICogImage _OutputImage;

        /// <summary>
        /// The AnalogGain, AutoExposure and ExposureTime properties read and write the camera's
        /// nodes directly, not these fields.
        /// </summary>
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.Minimum)]
        float  _AnalogGain;

        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.Minimum)]
        bool  _AutoExposure;

        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.Minimum)]
        double  _ExposureTimeInner;

        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.Minimum)]
        string _CameraName;

        /// <summary>
        /// The serial number that identifies the camera. InternalRun searches the device list for
        /// it, and OpenDevice compares against it and then overwrites it with the opened camera's
        /// DeviceSerialNumber. Both the copy constructor and the serialization constructor carry it
        /// over.
        /// </summary>
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.Minimum)]
        string _CameraSn;

        /// <summary>
        /// Set true when OpenDevice opens a device or finds the same camera already open, and false
        /// in CloseDevice. bIsOpened exposes it read-only.
        /// </summary>
        private bool _bIsOpened = false;

        /// <summary>
        /// When true, InternalRun hands out a separate copy of the acquired image instead of the
        /// acquisition field itself.
        /// </summary>
        private bool _CopyTwice;
        /// <summary>
        /// Tells which image field is current. OpenDevice first sets it from the camera's
        /// PixelFormat, and ProcessFrame sets it again from each frame's actual pixel type.
        /// </summary>
        private bool _IsColor;

        /// <summary>
        /// Set once StartGrabbingEx succeeds, or when OpenDevice finds the same camera already
        /// open. CloseDevice stops grabbing only while it is set, and clears it.
        /// </summary>
        bool m_bGrabbing = false;
        uint m_nRowStep;
        /// <summary>
        /// Receives the BMP that MV_CC_SaveImageEx_NET writes; nBmpBufferSize holds its length.
        /// </summary>
        byte[] _byteArrImageData;             //Bmp
        /// <summary>
        /// Receives RGB8 pixels from ConvertToRGB for every colour format other than RGB8_Packed;
        /// nConvertByteSize holds its length.
        /// </summary>
        byte[] ConvertByteArray;            //Convert Image Buffer
        /// <summary>
        /// Receives decoded pixels when the camera's ImageCompressionMode node reads 2;
        /// nHBDecodeSize holds its length.
        /// </summary>
        byte[] HBByteArray;                 //High Bandwidth Image Buffer
        /// <summary>
        /// Each size field records its buffer's length. The normal path reallocates only when a
        /// frame needs more, so a smaller frame reuses the larger array.
        /// </summary>
        uint nHBDecodeSize = 0;
        int nConvertByteSize = 0;
        int nBmpBufferSize = 0;
        /// <summary>
        /// The only SDK camera object. Every property and method below acts on whatever device it
        /// currently holds, so a property used before any device is created talks to an object
        /// without a device.
        /// </summary>
        private MyCamera m_MyCamera = new MyCamera();
        /// <summary>
        /// Each pointer addresses element 0 of its array and is renewed together with the array's
        /// GCHandle whenever that array is replaced.
        /// </summary>
        private IntPtr ptrDstBuffer = IntPtr.Zero;    //Destination image buffer
        private IntPtr ptrConvertRGBBuffer = IntPtr.Zero;
        private IntPtr ptrBmpRGBBuffer = IntPtr.Zero;
        // Each array above stays pinned while its pointer is kept; Dispose frees the pins.
        private GCHandle hHBByteArray;
        private GCHandle hConvertByteArray;
        private GCHandle hBmpByteArray;
        #endregion Member variables

        #region Constructors
        /// default constructor
        public MvCameraAcqTool()
        {
            // Nothing is opened here. The camera is opened by the first InternalRun from
            // _CameraSn, or by a caller that uses OpenDevice.
            DebugInfo("MvCameraAcqTool()");
        }

        /// copy constructor
        public MvCameraAcqTool(MvCameraAcqTool otherTool)
            : base(otherTool)
        {
            DebugInfo("MvCameraAcqTool(MvCameraAcqTool otherTool)");
            // Each input image is duplicated with Copy rather than shared by reference.
            if (otherTool._InputImageGrey8 != null)
            {
                _InputImageGrey8= otherTool._InputImageGrey8.Copy();
            }
            if (otherTool._InputImageRgb24 != null)
            {
                _InputImageRgb24 = otherTool._InputImageRgb24.Copy(CogImageCopyModeConstants.CopyPixels);
            }

            if (otherTool._OutputImage != null)
            {
                // if the input and the output of a tool are the same
                // and you try to copy them input and output will not be same anymore since
                // copying the input will change it to a new CogImage24PlanarColor
                // vps does not account for this so you need to make sure you don't copy it twice
                if (Object.ReferenceEquals(otherTool._InputImageGrey8, otherTool._OutputImage))
                {
                    _OutputImage = _InputImageGrey8;
                }
                else
                {
                    // Otherwise the new tool refers to the same output image object as the other
                    // tool.
                    _OutputImage = otherTool._OutputImage;
                }
            }

            // Only CopyTwice, the serial number and _IsColor are carried over from the camera
            // state. The new tool gets its own MyCamera from the field initializer, so its first
            // InternalRun searches for the camera whenever that object reports no handle.
            this._CopyTwice = otherTool._CopyTwice;
            // The serial number lets the copy find its camera again.
            this._CameraSn = otherTool._CameraSn;
            this._IsColor = otherTool._IsColor;

        }

        /// Constructor needed for serialization
        MvCameraAcqTool(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            DebugInfo("MvCameraAcqTool(SerializationInfo info, StreamingContext context)");
            DebugInfo(info.ToString());
            DebugInfo(context.ToString());
            // Only _CameraSn is read by name here. The device search in InternalRun later uses it
            // to find and open the camera.
            this._CameraSn = info.GetString("_CameraSn");
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Creates a copy of this tool
        /// </summary>
        /// <returns>The new CogToolBase</returns>
        protected override object Clone()
        {
            // All that Clone carries over is what the copy constructor copies: images, CopyTwice,
            // serial number and _IsColor.
            return new MvCameraAcqTool(this);
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~MvCameraAcqTool()
        {
            DebugInfo("~MvCameraAcqTool");
            // Dispose also calls CloseDevice, so it can run twice. On the second call the cleared
            // m_bGrabbing skips StopGrabbing, but close and destroy are issued again.
            CloseDevice();
        }

        // release the resources
        /// <summary>
        /// releases any resources held by the tool
        /// </summary>
        /// <param name="disposing">true if called from IDisposable.Dispose()</param>
        protected override void Dispose(bool disposing)
        {
            DebugInfo("MvCameraAcqTool Dispose(bool disposing)");
            // The device is closed before the pins are released. Each handle is checked with
            // IsAllocated because a buffer is pinned only once a frame that needs it has arrived.
            CloseDevice();
            if (hHBByteArray.IsAllocated)
            {
                hHBByteArray.Free();
            }
            if (hConvertByteArray.IsAllocated)
            {
                hConvertByteArray.Free();
            }
            if (hBmpByteArray.IsAllocated)
            {
                hBmpByteArray.Free();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Accessors, Mutators custom for the tool
        // these property accessors & mutators could be used in a script (within a toolblock)
            // after casting the CogToolBlockTerminal.Tool object to MvCameraAcqTool
            // they are not considered to be safe for design-run interaction
            // i.e. the Operator interface will not necessarily see the effect
            // of these operations
            // though you can develop this tool to make use of them

        public ICogImage OutputImage
        {
            // Read-only view of the image from the last run that succeeded.
            get { return _OutputImage; }
        }

        /// <summary>
        /// CopyTwice property
        /// </summary>
        public bool CopyTwice
        {
            get { return _CopyTwice; }
            set
            {
                // OnChanged is raised only on an actual change, with SfCopyTwice identifying which
                // state changed.
                if (_CopyTwice != value)
                {
                    _CopyTwice = value;
                    OnChanged(SfCopyTwice);
                }
            }
        }

        // --------------------- MvCameraCtrl Begin -------------------------
        //曝光时间
        public double ExposureTime
        {
            get
            {
                MyCamera.MVCC_FLOATVALUE pstFloatValue = new MyCamera.MVCC_FLOATVALUE();

                // Each read queries the camera's ExposureTime node. The return code is not
                // checked, so on failure the result is whatever the new struct holds.
                m_MyCamera.MV_CC_GetFloatValue_NET("ExposureTime", ref pstFloatValue);

                return pstFloatValue.fCurValue;
            }
            set
            {
                // The double is narrowed to float for the float node, and the SDK result is
                // ignored.
                DebugInfo("Set ExposureTime " + value.ToString());
                // ch:调节这里参考取流Demo(For adjustment refer to the sample of capturing)
                m_MyCamera.MV_CC_SetFloatValue_NET("ExposureTime", Convert.ToSingle(value));
            }
        }

        //自动曝光
        public bool AutoExposure
        {
            get
            {
                MyCamera.MVCC_ENUMVALUE pstEnumValue = new MyCamera.MVCC_ENUMVALUE();

                m_MyCamera.MV_CC_GetEnumValue_NET("ExposureAuto", ref pstEnumValue);
                // Any nonzero ExposureAuto value reads as true, so the 2 the setter writes reads
                // back as true and 0 reads back as false.
                if (0 == pstEnumValue.nCurValue)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                // ch:调节这里参考取流Demo(For adjustment refer to the sample of capturing)
                if (value)
                {
                    m_MyCamera.MV_CC_SetEnumValue_NET("ExposureAuto", 2);
                }
                else
                {
                    m_MyCamera.MV_CC_SetEnumValue_NET("ExposureAuto", 0);
                }
            }
        }

        //增益
        public double AnalogGain
        {
            get
            {
                MyCamera.MVCC_FLOATVALUE pstFloatValue = new MyCamera.MVCC_FLOATVALUE();

                // Same pattern as ExposureTime, on the Gain node, with the return code unchecked.
                m_MyCamera.MV_CC_GetFloatValue_NET("Gain", ref pstFloatValue);

                return pstFloatValue.fCurValue;
            }
            set
            {
                // ch:调节这里参考取流Demo(For adjustment refer to the sample of capturing)
                m_MyCamera.MV_CC_SetFloatValue_NET("Gain", Convert.ToSingle(value));
            }
        }

        //相机Name
        public string CameraName
        {
           get
            {
                MyCamera.MVCC_STRINGVALUE stStrValue = new MyCamera.MVCC_STRINGVALUE();

                // CameraName maps to the DeviceUserID node in both directions, so reading and
                // writing it changes the camera, not a field.
                m_MyCamera.MV_CC_GetStringValue_NET("DeviceUserID", ref stStrValue);

                return stStrValue.chCurValue;
            }
            set
            {
                m_MyCamera.MV_CC_SetStringValue_NET("DeviceUserID", value);
            }
        }

        // 相机SN
        public string CameraSn
        {
            get
            {
                MyCamera.MVCC_STRINGVALUE stStrValue = new MyCamera.MVCC_STRINGVALUE();

                // Returns the open device's DeviceSerialNumber, not _CameraSn. The setter body is
                // empty, so assigning has no effect.
                m_MyCamera.MV_CC_GetStringValue_NET("DeviceSerialNumber", ref stStrValue);

                return stStrValue.chCurValue;
            }
            set
            {
            }
        }

        //触发模式
        public bool TriggerMode
        {
            get
            {
                MyCamera.MVCC_ENUMVALUE pstEnumValue = new MyCamera.MVCC_ENUMVALUE();

                m_MyCamera.MV_CC_GetEnumValue_NET("TriggerMode", ref pstEnumValue);
                // Like AutoExposure, any nonzero TriggerMode value reads as true.
                if (0 == pstEnumValue.nCurValue)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                // Convert.ToUInt32 maps true to 1 and false to 0.
                m_MyCamera.MV_CC_SetEnumValue_NET("TriggerMode", Convert.ToUInt32(value));
            }
        }

        //触发源
        public EnumInfo TriggerSource
        {
            get
            {
                // The getter builds an EnumInfo listing every symbol the node supports, with
                // nCurValue set to the index of the current one.
                return GetEnumInfo("TriggerSource");
            }
            set
            {
                // Sends the symbolic name at SupportValueList[nCurValue], so a caller changes
                // nCurValue to the index of the wanted entry. An index outside the list throws
                // ArgumentOutOfRangeException from the List indexer.
                m_MyCamera.MV_CC_SetEnumValueByString_NET(value.KeyName, value.SupportValueList[value.nCurValue]);
            }
        }

        //触发激活
        public EnumInfo TriggerActivation
        {
            get
            {
                return GetEnumInfo("TriggerActivation");
            }
            set
            {
                // ch:调节这里参考取流Demo(For adjustment refer to the sample of capturing)
                m_MyCamera.MV_CC_SetEnumValue_NET(value.KeyName, Convert.ToUInt32(value.nCurValue));
            }
        }

        //软触发
        public int TriggerSoftware
        {
            set
            {
                // ch:调节这里参考取流Demo(For adjustment refer to the sample of capturing)
                m_MyCamera.MV_CC_SetCommandValue_NET("TriggerSoftware");
            }
        }

        // IO线设置GPO
        public bool GPO
        {
            set
            {
                // ch:调节这里参考取流Demo(For adjustment refer to the sample of capturing)
                m_MyCamera.MV_CC_SetEnumValue_NET("LineSelector", 2);
                m_MyCamera.MV_CC_SetEnumValue_NET("LineMode", 8);
            }
        }

        //是否打开状态
        public bool bIsOpened
        {
            // Mirrors _bIsOpened, which OpenDevice and CloseDevice maintain.
            get { return _bIsOpened; }

        }
        //--------------------- MvCameraCtrl End -------------------------
        #endregion
        #region Running tool programmatically, no user interface
        // not necessarily the same error message as what appears in the edit control
        // if that particular operator led to failure

        /// <summary>
        /// run the tool
        /// </summary>
        /// <param name="message">error message</param>
        /// <returns>results</returns>
        protected override CogToolResultConstants InternalRun(ref string message)
        {
            // One run ensures a device is open, writes the exposure, starts acquisition, takes one
            // frame and publishes it. Failures before a frame arrives return Error, a failed frame
            // returns Warning, and success returns Accept.
            DebugInfo("MvCameraAcqTool InternalRun");

            int nRet = 0;

            // A zero handle means m_MyCamera holds no device; only then is the camera looked up by
            // serial number. A device that is already open is reused without checking its serial.
            if (m_MyCamera.GetCameraHandle() == IntPtr.Zero)
            {
                // With a null or empty serial number there is nothing to search for, so the run
                // fails here.
                if (_CameraSn == null || _CameraSn.Length == 0)
                {
                    message = "Camera is not Opened.";
                    return CogToolResultConstants.Error;
                }

                bool bFindCamera = false;
                MyCamera.MV_CC_DEVICE_INFO_LIST stDeviceList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
                // EnumDeivce fills the list with GigE and USB devices sorted by serial number. Its
                // return code is not checked, so the loop relies on nDeviceNum alone.
                EnumDeivce(ref stDeviceList);

                MyCamera.MV_CC_DEVICE_INFO device = new MyCamera.MV_CC_DEVICE_INFO();
                // device keeps the last entry read. Because the loop breaks on a match, device is
                // the matching entry whenever bFindCamera ends up true.
                for (int i = 0; i < stDeviceList.nDeviceNum; i++)
                {
                    device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(stDeviceList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                    // GigE and USB3 entries keep their serial number in different structs inside
                    // SpecialInfo, each read with ByteToStruct. Entries of any other transport
                    // type are skipped.
                    if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                        if (gigeInfo.chSerialNumber != _CameraSn)
                        {
                            continue;
                        }
                        else
                        {
                            bFindCamera = true;
                            break;
                        }
                    }
                    else if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                    {
                        MyCamera.MV_USB3_DEVICE_INFO usbDeviceInfo = (MyCamera.MV_USB3_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stUsb3VInfo, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                        if (usbDeviceInfo.chSerialNumber == _CameraSn)
                        {
                            bFindCamera = true;
                            break;
                        }
                    }
                }

                if (bFindCamera)
                {
                    nRet = OpenDevice(device);
                    if (MyCamera.MV_OK != nRet)
                    {
                        // The code is printed in hex; for example, a code of -1 would appear as
                        // FFFFFFFF.
                        message = "Camera Open failed. ErrorCode:" + nRet.ToString("X");
                        return CogToolResultConstants.Error;
                    }
                }
                else
                {
                    message = "Cant find the special Camera, SerialNumber:" + _CameraSn;
                    return CogToolResultConstants.Error;
                }
            }

            // ExposureTime here is the property, so the value sent is the one just read back from
            // the camera.
            nRet = m_MyCamera.MV_CC_SetFloatValue_NET("ExposureTime", Convert.ToSingle(ExposureTime));
            DebugInfo("Set ExposureTime:" + ExposureTime.ToString() + "nRet:" + nRet.ToString("x"));
            // AcquisitionStart is issued on every run before waiting for a frame. OpenDevice sets
            // AcquisitionMode to single frame, and CloseDevice sets it back to SingleFrame.
            m_MyCamera.MV_CC_SetCommandValue_NET("AcquisitionStart");
            nRet = GetOneFrame();
            if (MyCamera.MV_OK != nRet)
            {
                message = "Get Image error. nRet:" + nRet.ToString("X");
                // A failed frame returns Warning rather than Error and leaves the device open.
                // _OutputImage keeps the previous run's image. For example, a -1 from a failed
                // pixel conversion shows as "Get Image error. nRet:FFFFFFFF".
                return CogToolResultConstants.Warning;
            }

            // _IsColor was just set by ProcessFrame for this frame, so the matching field holds
            // the new image.
            if (_IsColor)
            {
                _OutputImage = _InputImageRgb24;
            }
            else
            {
                _OutputImage = _InputImageGrey8;
            }

            // With CopyTwice, the output is a separate copy, and the acquisition field stays as
            // ProcessFrame left it.
            if (_CopyTwice)
            {
                if (_IsColor)
                {
                    _OutputImage = _InputImageRgb24.Copy(CogImageCopyModeConstants.CopyPixels);
                }
                else
                {
                    _OutputImage = _InputImageGrey8.Copy();
                }

                DebugInfo("CopyTwice");
                // The message is set even though the run still returns Accept.
                message = "Copied twice!";
            }

            // The output-image change is raised together with SfCreateLastRunRecord.
            OnChanged(SfOutputImage | SfCreateLastRunRecord);
            // Accept is reached only after a frame has been stored in one of the input fields.
            return CogToolResultConstants.Accept;
        }
        #endregion

        #region Creating run record for using the script tool (AKA toolblock)
        protected override void InternalCreateCurrentRecord(
            ICogRecord newRecord,
            int currentRecordEnable)
        {
            // The InputImage subrecord holds whichever input field _IsColor selects. It is added
            // regardless of currentRecordEnable.
            if (_IsColor)
            {
                newRecord.SubRecords.Add(new CogRecord(
                "InputImage", typeof(ICogImage),
                CogRecordUsageConstants.Input,
                false,
                _InputImageRgb24,
                "InputImage"));
            }
            else
            {
                newRecord.SubRecords.Add(new CogRecord(
                "InputImage", typeof(ICogImage),
                CogRecordUsageConstants.Input,
                false,
                _InputImageGrey8,
                "InputImage"));
            }
           
        }

        /// <summary>
        /// The OutputImage subrecord holds the same object as the current input field, not
        /// _OutputImage, so with CopyTwice set it shows the acquired image rather than its copy.
        /// The enable arguments are not consulted.
        /// </summary>
        protected override void InternalCreateLastRunRecord(
            ICogRecord newRecord,
            int lastRunRecordEnable,
            int lastRunRecordDiagEnable)
        {
            // if appropriate, organize this data based upon what is enabled

            if (_IsColor)
            {
                newRecord.SubRecords.Add(new CogRecord(
                    "OutputImage", typeof(ICogImage),
                    CogRecordUsageConstants.Result,
                    false,
                    _InputImageRgb24,
                    "OutputImage"));
            }
            else
            {
                newRecord.SubRecords.Add(new CogRecord(
                    "OutputImage", typeof(ICogImage),
                    CogRecordUsageConstants.Result,
                    false,
                    _InputImageGrey8,
                    "OutputImage"));
            }
           
           
        }
        #endregion

        #region MvCameraCtrl
        /// <summary>
        /// 枚举设备
        /// </summary>
        /// <param name="stDeviceList"></param>
        /// <returns></returns>
        public int EnumDeivce(ref MyCamera.MV_CC_DEVICE_INFO_LIST stDeviceList)
        {
            // GigE and USB devices are listed together, sorted by serial number, into the caller's
            // struct. The SDK return code is passed back unchanged.
            int nRet = MyCamera.MV_CC_EnumDevicesEx2_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref stDeviceList, null, MyCamera.MV_SORT_METHOD.SortMethod_SerialNumber);
            return nRet;
        }

        //如果设备没有被创建，那么可以借助device info创建device        
        /// <summary>
        /// 打开设备-参数为设备信息
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public int OpenDevice(MyCamera.MV_CC_DEVICE_INFO device)
        {
            // Guards against a null camera object before any handle query.
            if (null == m_MyCamera)
            {
                m_MyCamera = new MyCamera();
            }

            // ch:打开之前先关闭设备 | en: Close device first
            if (m_MyCamera.GetCameraHandle() != IntPtr.Zero)
            {
                // When a device already exists, the new entry's serial number decides. A different
                // camera is destroyed and a new one is created below, while the same camera is
                // kept and marked open and grabbing with no further setup.
                string strNewSerialNumber = null;
                if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                {
                    MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                    strNewSerialNumber = gigeInfo.chSerialNumber;
                }
                else if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                {
                    MyCamera.MV_USB3_DEVICE_INFO usbDeviceInfo = (MyCamera.MV_USB3_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stUsb3VInfo, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                    strNewSerialNumber = usbDeviceInfo.chSerialNumber;
                }
                // If the entry's transport is neither GigE nor USB3, strNewSerialNumber stays
                // null. That differs from any non-null _CameraSn, so the existing device is
                // destroyed.
                if (strNewSerialNumber != _CameraSn)
                {
                    m_MyCamera.MV_CC_DestroyDevice_NET();
                }
                else
                {
                    _bIsOpened = true;
                    m_bGrabbing = true;
                    return MyCamera.MV_OK;
                }
            }

            // ch:根据传入的设备信息创建相机实例 | en:Create device
            int nRet = m_MyCamera.MV_CC_CreateDevice_NET(ref device);
            // Creation failure returns at once; nothing has been opened yet.
            if (MyCamera.MV_OK != nRet)
            {
                return nRet;
            }

            // ch:打开设备 | en:Open device
            nRet = m_MyCamera.MV_CC_OpenDevice_NET();
            if (MyCamera.MV_OK != nRet)
            {
                // The open failed after a successful create, so the created instance is destroyed
                // before the code is returned.
                m_MyCamera.MV_CC_DestroyDevice_NET();
                return nRet;
            }
            _bIsOpened = true;

            // ch:探测网络最佳包大小(只对GigE相机有效) | en:Detect the optimal packet size (GigE cameras only)
            if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
            {
                // The packet size is written only when the SDK reports a positive optimum. Zero or
                // a negative value leaves the camera's setting as it was.
                int nPacketSize = m_MyCamera.MV_CC_GetOptimalPacketSize_NET();
                if (nPacketSize > 0)
                {
                    nRet = m_MyCamera.MV_CC_SetIntValue_NET("GevSCPSPacketSize", (uint)nPacketSize);
                }
            }
            nRet = m_MyCamera.MV_CC_SetHeartBeatTimeout_NET(10000);

            // ch:设置采集单帧模式 | en:Set single frame acquisition mode
            m_MyCamera.MV_CC_SetEnumValue_NET("AcquisitionMode", (uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_SINGLE);
            
            MyCamera.MVCC_INTVALUE_EX stParam = new MyCamera.MVCC_INTVALUE_EX();
            // From here on a failure closes the device again, so that the next open starts afresh.
            nRet = m_MyCamera.MV_CC_GetIntValueEx_NET("Height", ref stParam);
            if (MyCamera.MV_OK != nRet)
            {
                CloseDevice();
                return nRet;
            }
            // Height and Width come from the Ex variant, whose nCurValue is narrowed to uint here.
            uint nHeight = (uint)stParam.nCurValue;
            nRet = m_MyCamera.MV_CC_GetIntValueEx_NET("Width", ref stParam);
            if (MyCamera.MV_OK != nRet)
            {
                CloseDevice();
                return nRet;
            }
            uint nWidth = (uint)stParam.nCurValue;

            MyCamera.MVCC_ENUMVALUE stEnumValue = new MyCamera.MVCC_ENUMVALUE();
            nRet = m_MyCamera.MV_CC_GetEnumValue_NET("PixelFormat", ref stEnumValue);
            if(nRet != 0)
            {
                CloseDevice();
                return nRet;
            }
            // This is a first classification from PixelFormat: Mono and Bayer 8-bit formats give
            // false, while Bayer 10/12/16, YUV422, RGB and BGR give true. ProcessFrame
            // reclassifies each frame by its actual type, which can differ after decoding.
            _IsColor = IsColorPixelFormat((MyCamera.MvGvspPixelType)(int)stEnumValue.nCurValue);
            // The product of width and height; for example, 1280 × 1024 gives 1,310,720.
            m_nRowStep = nWidth * nHeight;

            // ch:获取数据包大小 | en:Get Payload Size
            MyCamera.MVCC_INTVALUE stIntValue = new MyCamera.MVCC_INTVALUE();
            // The PayloadSize value is not stored; only a failure to read it matters here, and
            // that failure closes the device.
            nRet = m_MyCamera.MV_CC_GetIntValue_NET("PayloadSize", ref stIntValue);
            if (MyCamera.MV_OK != nRet)
            {
                CloseDevice();
                return nRet;
            }

            // ch:开始取图 | en:Start grab image
            nRet = m_MyCamera.MV_CC_StartGrabbingEx_NET(0);
            // Grabbing must have started before m_bGrabbing is set, so that CloseDevice stops it
            // only when it is running.
            if (MyCamera.MV_OK != nRet)
            {
                CloseDevice();
                return nRet;
            }
            m_MyCamera.MV_CC_SetIntValue_NET("TLParamsLocked", 1);
            m_bGrabbing = true;

            MyCamera.MVCC_STRINGVALUE stStrValue = new MyCamera.MVCC_STRINGVALUE();
            nRet = m_MyCamera.MV_CC_GetStringValue_NET("DeviceSerialNumber", ref stStrValue);
            if (MyCamera.MV_OK != nRet)
            {
                CloseDevice();
                return nRet;
            }
            // _CameraSn is replaced with the serial number reported by the opened device, so
            // InternalRun and the copy constructor see the camera that is actually open.
            _CameraSn = stStrValue.chCurValue;
            return MyCamera.MV_OK;
        }

        /// <summary>
        /// 关闭设备
        /// </summary>
        public int CloseDevice()
        {
            // SetContinueMode(false) sets AcquisitionMode back to SingleFrame while the device is
            // still open. Its result is ignored.
            SetContinueMode(false);
            // ch:停止取流 | en:Stop grabbing
            if (m_bGrabbing)
            {
                m_bGrabbing = false;
                if (null != m_MyCamera) m_MyCamera.MV_CC_StopGrabbing_NET();
            }

            // ch:关闭设备 | en:Close device          
            if (null != m_MyCamera)
            {
                m_MyCamera.MV_CC_CloseDevice_NET();
                m_MyCamera.MV_CC_DestroyDevice_NET();
                _bIsOpened = false;
            }

            // Returns 0 whatever the SDK calls returned.
            return 0;
        }


        /// <summary>
        /// 设置连续/单帧模式
        /// </summary>
        /// <param name="bIsContinue"></param>
        /// <returns></returns>

        public int SetContinueMode(bool bIsContinue)
        {
            if (null == m_MyCamera)
            {
                // Returns MV_E_CALLORDER when there is no camera object; the SDK is not called.
                return MyCamera.MV_E_CALLORDER;
            }

            // In continuous mode the mode is written first and AcquisitionStart is sent only if
            // that write succeeded. Within this class only CloseDevice calls this method, passing
            // false.
            if (bIsContinue)
            {
                int nRet = m_MyCamera.MV_CC_SetEnumValueByString_NET("AcquisitionMode", "Continuous");
                if (MyCamera.MV_OK != nRet)
                {
                    return nRet;
                }

                m_MyCamera.MV_CC_SetCommandValue_NET("AcquisitionStart");
                return 0;
            }
            else
            {
                return m_MyCamera.MV_CC_SetEnumValueByString_NET("AcquisitionMode", "SingleFrame");
            }
        }

        /// <summary>
        /// 清空采集图像缓存
        /// </summary>
        /// <returns></returns>
        public int ClearImageBuffer()
        {
            if (null == m_MyCamera)
            {
                return MyCamera.MV_E_CALLORDER;
            }

            // Returns the SDK result directly.
            return m_MyCamera.MV_CC_ClearImageBuffer_NET();
        }
        #region 单个枚举型节点操作
        /// <summary>
        /// Snapshot of one enumeration node. nCurValue is an index into SupportValueList, not the
        /// camera's enum value. The constructor makes the list empty rather than null, so callers
        /// can iterate it even when the lookup failed.
        /// </summary>
        public class EnumInfo
        {
            public string KeyName;
            public int nCurValue;
            public List<string> SupportValueList;
            public EnumInfo()
            {
                SupportValueList = new List<string>();
            }
        }
        /// <summary>
        /// On failure the returned info has its KeyName set, an empty list and nCurValue 0, the
        /// same index that would mean "first entry".
        /// </summary>
        private EnumInfo GetEnumInfo(string strKey)
        {
            EnumInfo info = new EnumInfo();
            info.KeyName = strKey;

            MyCamera.MV_XML_NODE_FEATURE pXmlFeature = new MyCamera.MV_XML_NODE_FEATURE();
            int nSize = Marshal.SizeOf(new MyCamera.MV_XML_FEATURE_Enumeration());

            // The unmanaged block is sized for MV_XML_FEATURE_Enumeration and freed below on both
            // the success and the failure path.
            IntPtr ptrXmlFeature = Marshal.AllocHGlobal(nSize);
            pXmlFeature.enType = MyCamera.MV_XML_InterfaceType.IFT_IEnumeration;
            pXmlFeature.strName = info.KeyName;

            int nRet = m_MyCamera.MV_XML_GetNodeFeature_NET(ref pXmlFeature, ptrXmlFeature);
            if (nRet == MyCamera.MV_OK)
            {
                MyCamera.MV_XML_FEATURE_Enumeration stEnumFeature =
                    (MyCamera.MV_XML_FEATURE_Enumeration)Marshal.PtrToStructure(ptrXmlFeature, typeof(MyCamera.MV_XML_FEATURE_Enumeration));
                for (int i = 0; i < stEnumFeature.nSymbolicNum; ++i)
                {
                    info.SupportValueList.Add(stEnumFeature.strSymbolic[i].str);
                    // nCurValue becomes the position of the symbol equal to the current one; for
                    // example, if the third listed symbol matches, nCurValue is 2. If nothing
                    // matches, it stays 0.
                    if (stEnumFeature.strSymbolic[i].str == stEnumFeature.strCurrentSymbolic)
                        info.nCurValue = i;
                }
            }
            Marshal.FreeHGlobal(ptrXmlFeature);
            ptrXmlFeature = IntPtr.Zero;
            return info;
        }
        #endregion


        #region 获取一帧图像
        /// <summary>
        /// Borrows one frame from the SDK, processes it, and returns the frame whatever the
        /// outcome.
        /// </summary>
        public int GetOneFrame()
        {
            int result = MyCamera.MV_OK;
            MyCamera.MV_FRAME_OUT stFrameOutInfo = new MyCamera.MV_FRAME_OUT();

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            result = m_MyCamera.MV_CC_GetImageBuffer_NET(ref stFrameOutInfo, 1000);// 获取图像
            DebugInfo("MV_CC_GetImageBuffer_NET, nRet:" + result.ToString() +"FrameNum:"+ stFrameOutInfo.stFrameInfo.nFrameNum.ToString() + " cost:" + stopWatch.ElapsedMilliseconds.ToString());
            if (result == MyCamera.MV_OK)
            {
                // ProcessFrame runs only when a frame was obtained; otherwise the SDK's error code
                // is returned.
                result = ProcessFrame(stFrameOutInfo, stopWatch);
            }

            // FreeImageBuffer runs on every path, including a failed get or a failed process. Its
            // result is only logged.
            int nRet = m_MyCamera.MV_CC_FreeImageBuffer_NET(ref stFrameOutInfo);
            DebugInfo("MV_CC_FreeImageBuffer_NET " + nRet.ToString());

            return result;
        }

        /// <summary>
        /// Steps: optional decode into HBByteArray, classification by pixel type, then either RGB →
        /// BMP → CogImage24PlanarColor or Mono8 → CogImage8Root → CogImage8Grey. The image fields
        /// change only when a step completes without error.
        /// </summary>
        private int ProcessFrame(MyCamera.MV_FRAME_OUT stFrameOutInfo, Stopwatch stopWatch)
        {
            int result = MyCamera.MV_OK;
            bool bConvertImage = false;
            MyCamera.MV_CC_HB_DECODE_PARAM stDecodeParam = new MyCamera.MV_CC_HB_DECODE_PARAM();

            MyCamera.MV_FRAME_OUT_INFO_EX stFrameInfo = stFrameOutInfo.stFrameInfo;
            MyCamera.MVCC_ENUMVALUE stCompressionMode = new MyCamera.MVCC_ENUMVALUE();
            int nRetOfCompressionMode = 0;
            nRetOfCompressionMode = m_MyCamera.MV_CC_GetEnumValue_NET("ImageCompressionMode", ref stCompressionMode);
            // The decode path is taken only when the compression node can be read and holds 2; a
            // failed read means no decoding.
            if (MyCamera.MV_OK == nRetOfCompressionMode && 2u == stCompressionMode.nCurValue)
            {
                bConvertImage = true;

                // The first decode buffer is width × height × 4 bytes; for example, 1280 × 1024
                // gives 5,242,880.
                uint nDstBufSize = (uint)stFrameOutInfo.stFrameInfo.nWidth * (uint)stFrameOutInfo.stFrameInfo.nHeight * 4;
                // The buffer is replaced only when the current one is smaller; the old pin is
                // released first, so the old array can be collected.
                if (nHBDecodeSize < nDstBufSize)
                {
                    if (hHBByteArray.IsAllocated)
                    {
                        hHBByteArray.Free();
                    }
                    HBByteArray = new byte[nDstBufSize];
                    if (HBByteArray == null)
                    {
                        return MyCamera.MV_E_RESOURCE;
                    }

                    nHBDecodeSize = nDstBufSize;
                    // The decode writes into this managed array through a raw pointer, so the
                    // array is pinned. The pin and the pointer are renewed whenever the array is
                    // reallocated.
                    hHBByteArray = GCHandle.Alloc(HBByteArray, GCHandleType.Pinned);
                    this.ptrDstBuffer = Marshal.UnsafeAddrOfPinnedArrayElement(HBByteArray, 0);
                }

                ////高带宽图像解码
                stDecodeParam.pSrcBuf = stFrameOutInfo.pBufAddr;
                stDecodeParam.nSrcLen = stFrameOutInfo.stFrameInfo.nFrameLen;
                stDecodeParam.pDstBuf = ptrDstBuffer;
                stDecodeParam.nDstBufSize = nHBDecodeSize;
                // The decoder writes into the pinned HBByteArray through ptrDstBuffer. The source
                // is the SDK's frame buffer, which stays valid until GetOneFrame frees it.
                result = m_MyCamera.MV_CC_HB_Decode_NET(ref stDecodeParam);
                if (MyCamera.MV_OK != result)
                {
                    // On a buffer overflow, the decoder reports the length it needs in nDstBufLen.
                    // The buffer is rebuilt at exactly that size and the decode is retried once; a
                    // second failure returns its code.
                    if (MyCamera.MV_E_BUFOVER == result)
                    {
                        DebugInfo("MV_CC_HB_Decode_NET buffer overflow,try again");
                        // nHBDecodeSize takes the reported length, so later frames compare against
                        // it.
                        nHBDecodeSize = stDecodeParam.nDstBufLen;
                        hHBByteArray.Free();
                        HBByteArray = new byte[nHBDecodeSize];
                        if (HBByteArray == null)
                        {
                            return MyCamera.MV_E_RESOURCE;
                        }

                        hHBByteArray = GCHandle.Alloc(HBByteArray, GCHandleType.Pinned);
                        this.ptrDstBuffer = Marshal.UnsafeAddrOfPinnedArrayElement(HBByteArray, 0);
                        stDecodeParam.nDstBufSize = stDecodeParam.nDstBufLen;
                        stDecodeParam.pDstBuf = ptrDstBuffer;
                        result = m_MyCamera.MV_CC_HB_Decode_NET(ref stDecodeParam);
                        if (MyCamera.MV_OK != result)
                        {
                            DebugInfo("MV_CC_HB_Decode_NET failed again" + result.ToString("X"));
                            return result;
                        }
                        else
                        {
                            DebugInfo("MV_CC_HB_Decode_NET success");
                        }
                    }
                    else
                    {
                        DebugInfo("MV_CC_HB_Decode_NET failed" + result.ToString("X"));
                        return result;
                    }
                }
                else
                {
                    DebugInfo("MV_CC_HB_Decode_NET success");
                }

            }

            IntPtr pTemp = IntPtr.Zero;
            if (bConvertImage)
            {
                // After decoding, the pixel type, width and height come from the decoder's output
                // rather than from the frame header.
                pTemp = stDecodeParam.pDstBuf;
                stFrameInfo.enPixelType = stDecodeParam.enDstPixelType;
                stFrameInfo.nWidth = (UInt16)stDecodeParam.nWidth;
                stFrameInfo.nHeight = (UInt16)stDecodeParam.nHeight;
            }
            else
            {
                pTemp = stFrameOutInfo.pBufAddr;
            }
            
            // The colour test runs first. The colour and mono lists share no pixel type, so the
            // order does not change which branch a type takes.
            if (IsColorPixelFormat(stFrameInfo.enPixelType))
            {
                stopWatch.Restart();
                IntPtr pSrcRgb = IntPtr.Zero;
                // RGB8_Packed needs no conversion and is passed to the BMP step as it is.
                if (stFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed)
                {
                    pSrcRgb = pTemp;
                }
                else
                {
                    // RGB8 needs 3 bytes per pixel; for example, 1280 × 1024 × 3 = 3,932,160
                    // bytes.
                    int nConvertSize = (int)(stFrameInfo.nWidth * stFrameInfo.nHeight * 3);
                    if (nConvertByteSize < nConvertSize)
                    {
                        if (hConvertByteArray.IsAllocated)
                        {
                            hConvertByteArray.Free();
                        }
                        ConvertByteArray = new byte[nConvertSize];
                        if (ConvertByteArray == null)
                        {
                            return MyCamera.MV_E_RESOURCE;
                        }
                        hConvertByteArray = GCHandle.Alloc(ConvertByteArray, GCHandleType.Pinned);
                        this.ptrConvertRGBBuffer = Marshal.UnsafeAddrOfPinnedArrayElement(ConvertByteArray, 0);

                        nConvertByteSize = nConvertSize;
                    }
                    // A conversion failure returns -1 from ConvertToRGB, and that value reaches
                    // InternalRun.
                    result = ConvertToRGB(m_MyCamera, pTemp, stFrameInfo.nHeight, stFrameInfo.nWidth, stFrameInfo.enPixelType, ptrConvertRGBBuffer);
                    if (result != MyCamera.MV_OK)
                    {
                        return result;
                    }
                    pSrcRgb = ptrConvertRGBBuffer;
                }

                int nRgbLen = (int)(stFrameInfo.nWidth) * 3;
                // The 2048 bytes beyond the raw RGB bytes leave room for the BMP's headers and row
                // padding; for example, 1280 × 3 × 1024 + 2048 = 3,934,208.
                int nImageBufferLen = nRgbLen * (int)(stFrameInfo.nHeight) + 2048;
                if (nBmpBufferSize < nImageBufferLen)
                {
                    if (hBmpByteArray.IsAllocated)
                    {
                        hBmpByteArray.Free();
                    }
                    _byteArrImageData = new byte[nImageBufferLen];
                    if (_byteArrImageData == null)
                    {
                        return result;
                    }
                    hBmpByteArray = GCHandle.Alloc(_byteArrImageData, GCHandleType.Pinned);
                    this.ptrBmpRGBBuffer = Marshal.UnsafeAddrOfPinnedArrayElement(_byteArrImageData, 0);

                    nBmpBufferSize = nImageBufferLen;
                }
                MyCamera.MV_SAVE_IMAGE_PARAM_EX pSaveParam = new MyCamera.MV_SAVE_IMAGE_PARAM_EX();
                pSaveParam.nWidth = (uint)(stFrameInfo.nWidth);
                pSaveParam.nHeight = (uint)(stFrameInfo.nHeight);
                pSaveParam.enPixelType = MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed;
                pSaveParam.pData = pSrcRgb;
                // The source length is the unpadded RGB size, width × 3 × height.
                pSaveParam.nDataLen = (uint)(nRgbLen * stFrameInfo.nHeight);
                pSaveParam.pImageBuffer = ptrBmpRGBBuffer;
                pSaveParam.nBufferSize = (uint)nImageBufferLen;
                pSaveParam.enImageType = MyCamera.MV_SAVE_IAMGE_TYPE.MV_Image_Bmp;
                // The BMP is written into ptrBmpRGBBuffer. The Bitmap below reads its pixels where
                // the file header's bfOffBits (bytes 10 to 13) points, with rows padded to a
                // multiple of 4 bytes as BMP stores them.
                pSaveParam.iMethodValue = 2;
                // If saving fails, the failure is only logged. The non-OK result is returned at
                // the end and neither image field changes.
                result = m_MyCamera.MV_CC_SaveImageEx_NET(ref pSaveParam);
                if (result != MyCamera.MV_OK) 
                {
                    DebugInfo("MV_CC_SaveImageEx_NET failed" + result.ToString("X"));
                }
                else
                {
                    // BMP rows are padded to a multiple of 4 bytes; for example, width 1001 gives
                    // 3003 + 3 = 3006, then 3006 / 4 = 751 and 751 × 4 = 3004.
                    int bitmapStride = (int)(stFrameInfo.nWidth * 3 + 3) / 4 * 4;
                    // 将图像转换成CogImage24PlanarColor
                    Bitmap bitmap = new Bitmap((int) (stFrameInfo.nWidth), (int) (stFrameInfo.nHeight),bitmapStride, PixelFormat.Format24bppRgb, ptrBmpRGBBuffer + BitConverter.ToInt32(_byteArrImageData, 10));
                    // Rotate180FlipX amounts to a vertical flip, which reverses the order of the
                    // rows read from the BMP.
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

                    // The Bitmap wraps ptrBmpRGBBuffer, and it is disposed right after the
                    // CogImage24PlanarColor has been built from it.
                    CogImage24PlanarColor cogImageTemp = new CogImage24PlanarColor(bitmap);
                    bitmap.Dispose();
                    DebugInfo("Convert to  CogImage24PlanarColor cost: " + stopWatch.ElapsedMilliseconds.ToString());
                    _IsColor = true;
                    // The stored image is a pixel copy, so it does not depend on the reused BMP
                    // buffer being overwritten by the next frame.
                    _InputImageRgb24 = cogImageTemp.Copy(CogImageCopyModeConstants.CopyPixels);
                    _InputImageGrey8 = null;
                    GC.Collect();

                    // The input-image change is raised together with SfCreateCurrentRecord.
                    OnChanged(SfInputImage | SfCreateCurrentRecord);
                }
            }
            else if(IsMonoPixelFormat(stFrameInfo.enPixelType))
            {
                IntPtr pSrcMono = IntPtr.Zero;
                GCHandle hSrcData = new GCHandle();
                // Mono8 and the four 8-bit Bayer types are already one byte per pixel, so their
                // raw bytes are used directly as grey.
                if (stFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8 ||
                    stFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8 ||
                    stFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8 ||
                    stFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8 ||
                    stFrameInfo.enPixelType == MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8)
                {
                    pSrcMono = pTemp;
                }
                else
                {
                    // The grey root keeps a pointer into this array, so it stays pinned until the
                    // Copy below.
                    System.Byte[] srcData = new System.Byte[stFrameInfo.nWidth * stFrameInfo.nHeight];
                    hSrcData = GCHandle.Alloc(srcData, GCHandleType.Pinned);
                    pSrcMono = Marshal.UnsafeAddrOfPinnedArrayElement(srcData, 0);
                    // Other mono formats, such as Mono10 or Mono12, are converted to Mono8 into
                    // the newly pinned srcData. The pin is freed before an early return on
                    // failure.
                    result = ConvertToMono8(m_MyCamera, pTemp, pSrcMono, stFrameInfo.nHeight, stFrameInfo.nWidth, stFrameInfo.enPixelType);
                    if (result != MyCamera.MV_OK)
                    {
                        hSrcData.Free();
                        return result;
                    }
                }
                

                // Set up the CogImage8root arguments
                CogImage8Root cogImage8Root = new CogImage8Root();
                // The row stride equals the width, because both the Mono8 conversion output and
                // the 8-bit raw formats are packed without padding.
                cogImage8Root.Initialize((int)stFrameInfo.nWidth, (int)stFrameInfo.nHeight, pSrcMono, (int)stFrameInfo.nWidth, null);
                DebugInfo("cogImage8root Initialize cost" + stopWatch.ElapsedMilliseconds.ToString());

                // Set up the CogImage8Grey
                CogImage8Grey grey = new CogImage8Grey();
                grey.SetRoot(cogImage8Root);
                DebugInfo("cogImage8Root SetRoot cost" + stopWatch.ElapsedMilliseconds.ToString());
                // Set up the CogImage8Grey argument
                _IsColor = false;
                _InputImageGrey8 = grey.Copy();
                // The pin is released only after Copy; in the direct path nothing was pinned, so
                // IsAllocated is false.
                if (hSrcData.IsAllocated)
                {
                    hSrcData.Free();
                }
                DebugInfo("cogImage8Root Copy cost" + stopWatch.ElapsedMilliseconds.ToString());
                _InputImageRgb24 = null;
                // The mono path raises the same flags as the colour path, after setting the grey
                // field and clearing the colour one.
                OnChanged(SfInputImage | SfCreateCurrentRecord);
                DebugInfo("OnChanged cost" + stopWatch.ElapsedMilliseconds.ToString());
            }
            else
            {
                // A pixel type in neither list, for example a format not named in
                // IsColorPixelFormat or IsMonoPixelFormat, leaves both image fields unchanged and
                // returns MV_E_SUPPORT.
                result = MyCamera.MV_E_SUPPORT;
            }

            return result;
        }

        /// <summary>
        /// Converts one frame to Mono8 with the SDK. A null pointer gives MV_E_PARAMETER, an SDK
        /// failure gives -1, and success gives MV_OK.
        /// </summary>
        private int ConvertToMono8(object obj, IntPtr pInData, IntPtr pOutData, System.UInt16 nHeight, System.UInt16 nWidth, MyCamera.MvGvspPixelType nPixelType)
        {
            if (IntPtr.Zero == pInData || IntPtr.Zero == pOutData)
            {
                return MyCamera.MV_E_PARAMETER;
            }
            int result = MyCamera.MV_OK;
            // The camera object arrives as object and is cast back with as.
            MyCamera axCtrl = obj as MyCamera;

            MyCamera.MV_PIXEL_CONVERT_PARAM stConverParam = new MyCamera.MV_PIXEL_CONVERT_PARAM();
            stConverParam.pSrcData = pInData;
            if (IntPtr.Zero == stConverParam.pSrcData)
            {
                return -1;
            }
            stConverParam.nWidth = nWidth;
            stConverParam.nHeight = nHeight;
            stConverParam.enSrcPixelType = nPixelType;
            // Bits 16 to 23 of the pixel-type value are taken as bits per pixel. The source length
            // is width × height × bits / 8; for example, 100 × 100 at 12 bits gives 15,000 bytes.
            stConverParam.nSrcDataLen = (uint)(nWidth * nHeight * ((uint)nPixelType >> 16 & 0x00ff) >> 3);
            stConverParam.nDstBufferSize = (uint)(nWidth * nHeight * 24 >> 3);
            stConverParam.pDstBuffer = pOutData;
            stConverParam.enDstPixelType = MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8;

            stConverParam.nDstBufferSize = (uint)(nWidth) * (uint)(nHeight) * 3;
            result = axCtrl.MV_CC_ConvertPixelType_NET(ref stConverParam);

            if (result != MyCamera.MV_OK)
            {
                // The SDK's own error code is replaced by -1, so InternalRun's message shows
                // FFFFFFFF rather than the specific code.
                return -1;
            }

            return result;
        }

        /// <summary>
        /// Converts one frame to RGB8_Packed with the same parameter layout as ConvertToMono8. It
        /// returns 0 on success, -1 on SDK failure, and MV_E_PARAMETER for a null pointer.
        /// </summary>
        private int ConvertToRGB(object obj, IntPtr pSrc, System.UInt16 nHeight, System.UInt16 nWidth, MyCamera.MvGvspPixelType nPixelType, IntPtr pDst)
        {
            if (IntPtr.Zero == pSrc || IntPtr.Zero == pDst)
            {
                return MyCamera.MV_E_PARAMETER;
            }

            int result = MyCamera.MV_OK;
            MyCamera axCtrl = obj as MyCamera;

            MyCamera.MV_PIXEL_CONVERT_PARAM stConverParam = new MyCamera.MV_PIXEL_CONVERT_PARAM();
            stConverParam.pSrcData = pSrc;
            if (IntPtr.Zero == stConverParam.pSrcData)
            {
                return -1;
            }
            stConverParam.nWidth = nWidth;
            stConverParam.nHeight = nHeight;
            stConverParam.enSrcPixelType = nPixelType;
            stConverParam.nSrcDataLen = (uint)(nWidth * nHeight * ((uint)nPixelType >> 16 & 0x00ff) >> 3);
            // The destination size is width × height × 24 / 8, the 3 bytes per pixel that
            // ProcessFrame reserved in ConvertByteArray.
            stConverParam.nDstBufferSize = (uint)(nWidth * nHeight * 24 >> 3);
            stConverParam.pDstBuffer = pDst;
            stConverParam.enDstPixelType = MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed;

            stConverParam.nDstBufferSize = (uint)(nWidth) * (uint)(nHeight) * 3;

            result = axCtrl.MV_CC_ConvertPixelType_NET(ref stConverParam);
            if (result != MyCamera.MV_OK)
            {
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// ch:判断是否是黑白格式 | en:Determine whether it is a black and white format
        /// </summary>
        /// <param name="enType"></param> 
        /// <returns></returns>
        private bool IsMonoPixelFormat(MyCamera.MvGvspPixelType enType)
        {
            // Only Mono formats and the 8-bit Bayer types count as mono here; Bayer at 10 bits or
            // more is classed as colour in IsColorPixelFormat.
            switch (enType)
            {
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono16:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// ch:判断是否是彩色格式 | en:Determine whether it is a color format
        /// </summary>
        /// <param name="enType"></param> 
        /// <returns></returns>
        private bool IsColorPixelFormat(MyCamera.MvGvspPixelType enType)
        {
            // This list decides the branch in ProcessFrame and the first value of _IsColor in
            // OpenDevice, so adding a type here moves it to the RGB path.
            switch (enType)
            {
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_YUYV_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR16:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG16:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB16:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG16:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGBA8_Packed:
                case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGRA8_Packed:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The body is empty, but every call still builds its argument string first. That includes
        /// property reads such as ExposureTime.ToString() in InternalRun, which query the camera
        /// again.
        /// </summary>
        private void DebugInfo(string strInfo)
        {
        }
        #endregion
        #endregion
    }
}

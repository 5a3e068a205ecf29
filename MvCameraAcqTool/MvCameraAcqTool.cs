/*
 * Acquires single frames from a camera through the MvCamCtrl.NET SDK and publishes them as
 * VisionPro images from a CogToolBase tool. A run takes cameraLock and pushes the stored exposure,
 * gain, region and custom node values to the camera, stopping grabbing around region or
 * custom-node writes and restarting it afterwards. It then clears queued frames, issues
 * AcquisitionStart and takes one buffer. That buffer is HB-decoded when the camera reports that
 * mode, converted to Mono8 or BGR8 when needed, and wrapped as a grey or planar colour image that
 * becomes the input record and the output. OpenDevice must come before a run: it sets the camera
 * and seeds the stored settings from it once, and CloseDevice, Dispose and the finalizer release
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Diagnostics;

using Cognex.VisionPro;
using Cognex.VisionPro.Implementation;

using System.Drawing.Drawing2D;
using System.Drawing.Design;
using MvCamCtrl.NET;
using static MvCamCtrl.NET.MyCamera;

namespace MvCameraAcqTool
{
    // The class attributes mark the tool serializable and name its editor. They declare input
    // terminals AnalogGain (0), AutoExposure (1), CameraSn (2), ExposureTime (3) and Timeout (4),
    // and output terminals CameraHandle (0) and OutputImage (1).
    [Serializable, DesignerCategory("")]
    [CogDefaultToolOutputTerminalAttribute(1, "OutputImage", "OutputImage")]

    [CogDefaultToolInputTerminalAttribute(1,   "AutoExposure", "AutoExposure")]
    [CogDefaultToolInputTerminalAttribute(2,   "CameraSn", "CameraSn")]
    [CogDefaultToolInputTerminalAttribute(3,   "ExposureTime", "ExposureTime")]
    [CogDefaultToolInputTerminalAttribute(4,   "Timeout", "Timeout")]
    [CogDefaultToolInputTerminalAttribute(0,   "AnalogGain", "AnalogGain")]

    [Editor(typeof(MvVPCameraToolEditV2), typeof(Control))]

    #region output of tool

    // output of tool
    [CogDefaultToolOutputTerminalAttribute(0, "CameraHandle", "CameraHandle")]

    #endregion

    public class MvCameraAcqTool : CogToolBase
    {
        /// <summary>
        /// Change bits for OnChanged start at bit 5, so Sf0 is 32. The bits below follow as
        /// CopyTwice 32, InputImage 64, InputImageRgb24 128, OutputImage 256, OutputImageGray8 512
        /// and OutputImageRgb24 1024, and SfNextSf is 2048, the next unused bit.
        /// </summary>
        const long Sf0 = 1L << 5;         
        /// <summary>
        /// MvCameraAcqTool subUsage bit: CopyTwice
        /// </summary>
        public const long SfCopyTwice = Sf0;

        /// <summary>
        /// MvCameraAcqTool subUsage bit: InputImage
        /// </summary>
        public const long SfInputImage = Sf0 << 1;

        /// <summary>
        /// MvCameraAcqTool subUsage bit: InputImageRgb24
        /// </summary>
        public const long SfInputImageRgb24 = Sf0 << 2;
        /// <summary>
        /// MvCameraAcqTool subUsage bit: OutputImage
        /// </summary>
        public const long SfOutputImage = Sf0 << 3;

        /// <summary>
        /// MvCameraAcqTool subUsage bit: OutputImageGray8
        /// </summary>
        public const long SfOutputImageGray8 = Sf0 << 4;

        /// <summary>
        /// MvCameraAcqTool subUsage bit: OutputImageRgb24
        /// </summary>
        public const long SfOutputImageRgb24 = Sf0 << 5;

        /// <summary>
        /// MvCameraAcqTool subUsage bit counting
        /// </summary>
        protected const long SfNextSf = Sf0 << 6;

        /// <summary>
        /// Grey image from the last built frame. After each built frame exactly one of this and
        /// _InputImageRgb24 is non-null, chosen by _needOutputColorImage; before any frame both are
        /// null.
        /// </summary>
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.InputImages)]
        private CogImage8Grey _InputImageGrey8;
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.OutputImages)]
        private CogImage24PlanarColor _InputImageRgb24;
        /// <summary>
        /// Value returned by OutputImage, set by a successful InternalRun. Without CopyTwice it is
        /// the same object as the current input image; with CopyTwice it is a separate copy.
        /// </summary>
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.OutputImages)]
        private ICogImage _OutputImage;

        /// <summary>
        /// The stored settings from here to _CameraSn are written to the camera by
        /// SetRunningParameters on each run, wherever they differ from the camera's value.
        /// InitParametersFromCamera fills the camera-backed ones from the device once per open.
        /// </summary>
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.Minimum)]
        private double _AnalogGain = 0;   

        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.Minimum)]
        private bool _AutoExposure = false;
         
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.Minimum)]
        private double _ExposureTime = 0;

        /// <summary>
        /// Wait passed to MV_CC_GetImageBuffer_NET for one frame; the default is 1000.
        /// </summary>
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.Minimum)]
        private int _Timeout = 1000;

        /// <summary>
        /// Serial matched against enumerated devices when the tool is deserialized; OpenDevice
        /// overwrites it with the serial read back from the device.
        /// </summary>
        [CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine.Minimum)]
        private string _CameraSn = "";

        /// <summary>
        /// Held while InternalRun configures and grabs and while CloseDevice releases the camera,
        /// so a close cannot null camera in the middle of a run's camera calls.
        /// </summary>
        private object cameraLock = new object(); 

        /// <summary>
        /// Set by OpenDevice and cleared by CloseDevice or a failed reopen; ClearImageBuffer and
        /// IsCustomPropertiesChanged do nothing while it is false.
        /// </summary>
        private bool _bIsOpened = false;
        private bool _CopyTwice = false;
        /// <summary>
        /// Decided per frame in GetOneFrame, from OutputPixelFormat or, when that is Unknown, from
        /// the frame's pixel type. InternalRun and InternalCreateCurrentRecord use it to pick the
        /// colour or the grey image.
        /// </summary>
        private bool _needOutputColorImage = false;
        /// <summary>
        /// Makes InitParametersFromCamera read the camera only once per open; CloseDevice clears it
        /// so the next open reads again.
        /// </summary>
        private bool _isParametersInited = false;
        public bool AutoPreparedEnable = true;

        /// <summary>
        /// Enumeration value written to the PreampGain node in place of AnalogGain, whenever
        /// IsPreamGain reports that node writable.
        /// </summary>
        public uint PreampGain = 0;
        /// <summary>
        /// Tracks whether this tool has started grabbing. StartGrabInner and StopGrabInner return
        /// early without calling the camera when it already holds the wanted value, and they change
        /// it only when the camera call succeeds.
        /// </summary>
        public bool IsGrabbing = false;
        /// <summary>
        /// Region targets that SetRunningParamWithStopGrab writes whenever the camera's value
        /// differs, stopping grabbing before each write.
        /// </summary>
        public long ImageWidth = 0;
        public long ImageHeight = 0;
        public long OffsetX = 0;
        public long OffsetY = 0;
        /// <summary>
        /// Each entry holds a node name, type and value text; Prepare applies them in list order
        /// and IsPropertyChanged compares them. The first list targets camera.Parameters and the
        /// second FrameGrabber.Parameters.
        /// </summary>
        public List<NodeInfo> CameraCustomProperties = new List<NodeInfo>();
        public List<NodeInfo> FrameGrabberCustomProperties = new List<NodeInfo>();

        /// <summary>
        /// Open camera handle from cameraManager. It is null until OpenDevice or deserialization
        /// opens a camera, and null again after CloseDevice.
        /// </summary>
        private CameraImpl camera = null;

        /// <summary>
        /// Conversion target reused across frames. It is replaced only when a frame needs more than
        /// nConvertByteSize bytes, so it never shrinks.
        /// </summary>
        private byte[] ConvertByteArray = null;
        /// <summary>
        /// HB decode target, grown the same way and tracked by nHBDecodeSize, including the size
        /// the decoder reports on a buffer-overflow retry.
        /// </summary>
        private byte[] HBByteArray = null;
        private uint nHBDecodeSize = 0;
        private uint nConvertByteSize = 0;
         
        /// <summary>
        /// Grey forces Mono8 output and PlanarRGB8 forces BGR colour output; Unknown lets each
        /// frame's pixel type decide.
        /// </summary>
        private Cognex.VisionPro.CogImagePixelFormatConstants _outputPixelFormat = CogImagePixelFormatConstants.Unknown;
        /// <summary>
        /// Snapshot of an enumeration node. nCurValue is the index in SupportValueList of the
        /// current symbolic name, and it stays 0 when the node could not be read or no entry
        /// matched.
        /// </summary>
        public class EnumInfo
        {
            public string KeyName;
            public int nCurValue = 0;
            public List<string> SupportValueList = new List<string>();

        };
        CameraManager cameraManager = CameraManager.CreateInstance();
        /// <summary>
        /// Text describing the last failed Prepare write; SetRunningParamWithStopGrab copies it
        /// into the run message.
        /// </summary>
        private string RunError = string.Empty;
        // Default constructor
        public MvCameraAcqTool()
        {
            DebugInfo("MvCameraAcqTool()");
        }

        // Copy constructor
        public MvCameraAcqTool(MvCameraAcqTool otherTool) : base(otherTool)
        {
            DebugInfo("MvCameraAcqTool(MvCameraAcqTool otherTool)");
            // Takes a copy of the grey input image. This constructor does not carry over the
            // colour image, the camera handle or the stored exposure, gain and serial settings.
            if (otherTool._InputImageGrey8 != null)
            {
                this._InputImageGrey8 = (CogImage8Grey)otherTool._InputImageGrey8.Copy();
            }
            if (otherTool._OutputImage != null)
            {
                // keep the output image the same as the input image
                if (Object.ReferenceEquals(otherTool._InputImageGrey8, otherTool._OutputImage))
                {
                    this._OutputImage = this._InputImageGrey8;
                }
                else
                {
                    // if the output image is not identical to the input image, just copy the output image ref
                    this._OutputImage = otherTool._OutputImage;
                }
            }
            this._CopyTwice = otherTool._CopyTwice;
        }

        // Constructor for deserialization by .NET and for Copy
        // During deserialization .NET will first call either the default constructor if defined,
        // otherwise it will construct without calling any constructor, then call
        // the following constructor, and then call the method tagged as OnDeserializedAttribute.
        // When copying, the following constructor gets called after the copy constructor.
        private MvCameraAcqTool(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DebugInfo("MvCameraAcqTool(SerializationInfo info, StreamingContext context)");
            DebugInfo("MvCameraAcqTool SerializationInfo Enumerator start");
            // Walks every serialized entry only to pass its name and value to DebugInfo; no field
            // is read from them here.
            SerializationInfoEnumerator el = info.GetEnumerator();
            while (el.MoveNext())
            {
                DebugInfo(el.Name + " " + el.Value);
            }

            // With no serial there is nothing to match, so the tool stays closed.
            if (_CameraSn == null || _CameraSn.Length == 0)
            {
                DebugInfo("Camera serial number is empty, please check");
                _bIsOpened = false;
                return;
            }

            int nRet = 0;
            // Reopens only when the tool was open, choosing the enumerated device whose serial
            // equals _CameraSn. InitParametersFromCamera is not called here, so the stored
            // settings keep their deserialized values.
            if (_bIsOpened)
            {
                MV_CC_DEVICE_INFO_LIST stDevList = new MV_CC_DEVICE_INFO_LIST();
                cameraManager.EnumCamera(ref stDevList);
                for(int i = 0; i < stDevList.nDeviceNum; ++i)
                {
                    // Each list entry is a pointer to native device info, which is copied into a
                    // managed struct before its serial is compared.
                    MV_CC_DEVICE_INFO stDeviceInfo = (MV_CC_DEVICE_INFO)Marshal.PtrToStructure(stDevList.pDeviceInfo[i], typeof(MV_CC_DEVICE_INFO));
                    if(_CameraSn == CameraManager.GetSerialNumber(stDeviceInfo))
                    {
                        ICamera stCamera = null;
                        nRet = cameraManager.OpenCamera(stDeviceInfo, out stCamera);
                        if(nRet != MyCamera.MV_OK)
                        {
                            break;
                        }
                        camera = stCamera as CameraImpl;
                        break;
                    }
                }
                
                // If no device matches, or OpenCamera fails, camera stays null and the tool is
                // marked closed.
                if (camera == null)
                {
                    _bIsOpened = false;
                }
            }
        }
        protected override object Clone()
        {
            // Copies are made by the copy constructor.
            return new MvCameraAcqTool(this);
        }
        /// <summary>
        /// The finalizer and Dispose both go through CloseDevice, which nulls camera under the
        /// lock, so a second call makes no device call.
        /// </summary>
        ~MvCameraAcqTool()
        {
            DebugInfo("~MvCameraAcqTool");
            CloseDevice();
        }
        protected override void Dispose(bool disposing)
        {
            DebugInfo("MvCameraAcqTool Dispose(bool disposing)");
            CloseDevice();
            base.Dispose(disposing);
        }

        #region Public Methods

        public ICogImage OutputImage
        {
            get
            {
                return _OutputImage;
            }
        }

        public bool CopyTwice
        {
            get
            {
                return _CopyTwice;
            }
            set
            {
                // Raises a change only on a real change, so assigning the same value fires no
                // event.
                if (_CopyTwice != value)
                {
                    _CopyTwice = value;
                    OnChanged(SfCopyTwice);
                }
            }
        }

        /// <summary>
        /// Unlike CopyTwice, the setters for the stored settings raise no change event; their
        /// values reach the camera on the next run.
        /// </summary>
        public bool AutoExposure
        {
            get
            {
                return _AutoExposure;
            }
            set
            {
                _AutoExposure = value;
            }

        }
        public double ExposureTime
        {
            get
            {
                return _ExposureTime;
            }
            set
            {
                _ExposureTime = value;
            } 
        }
        public double AnalogGain
        {
            get
            {
                return _AnalogGain;
            }
            set
            {
                _AnalogGain = value;
            }

        }
        /// <summary>
        /// Reads and writes the device's DeviceUserID node directly, without caching, so it needs
        /// an open camera.
        /// </summary>
        public string CameraName
        {
            set
            {
                camera.Parameters.SetStringValue("DeviceUserID", value);
            }
            get
            {
                MVCC_STRINGVALUE stName = new MVCC_STRINGVALUE();
                camera.Parameters.GetStringValue("DeviceUserID", ref stName);
                return stName.chCurValue;
            }
        }

        /// <summary>
        /// Setting this opens nothing by itself; deserialization matches it, and OpenDevice
        /// overwrites it.
        /// </summary>
        public string CameraSn
        {
            get
            {
                return _CameraSn;
            }
            set
            {
                _CameraSn = value;
            }
        }
        /// <summary>
        /// Any nonzero TriggerMode enumeration value reads as true; the setter writes 1 for true
        /// and 0 for false.
        /// </summary>
        public bool TriggerMode
        {
            get
            {
                MVCC_ENUMVALUE stValue = new MVCC_ENUMVALUE();
                camera.Parameters.GetEnumValue("TriggerMode", ref stValue);
                if (stValue.nCurValue == 0)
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
                camera.Parameters.SetEnumValue("TriggerMode", Convert.ToUInt32(value));
            }
        }
        public int Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _Timeout = value;
            }
        }
        public CogImagePixelFormatConstants OutputPixelFormat
        {
            get
            {
                return _outputPixelFormat;
            }
            set
            {
                // Only the three formats GetOneFrame handles are accepted; any other value throws
                // and leaves the previous format in place.
                switch(value)
                {
                    case CogImagePixelFormatConstants.Grey:
                    case CogImagePixelFormatConstants.PlanarRGB8:
                    case CogImagePixelFormatConstants.Unknown: 
                        _outputPixelFormat = value;
                        break;
                    default:
                        throw (new Exception("Unsupport PixelFormat"));
                }
            }
        }
        /// <summary>
        /// Each get queries the camera afresh through GetEnumInfo. The setter sends the list entry
        /// at nCurValue, so changing the index alone selects a new value.
        /// </summary>
        public EnumInfo TriggerSource
        {
            get
            {
                return GetEnumInfo("TriggerSource");
            } 
            set
            {
                camera.Parameters.SetEnumValueByString(value.KeyName, value.SupportValueList[value.nCurValue]);
            }
        }
        public EnumInfo TriggerActivation
        {
            get
            {
                return GetEnumInfo("TriggerActivation");
            }
            set
            {
                // As for TriggerSource and TriggerSelector, nCurValue is an index into
                // SupportValueList, and the entry there is sent by name.
                camera.Parameters.SetEnumValueByString(value.KeyName, value.SupportValueList[value.nCurValue]);
            }
        }

        public EnumInfo TriggerSelector
        {
            get
            {
                return GetEnumInfo("TriggerSelector");
            }
            set
            {
                camera.Parameters.SetEnumValueByString(value.KeyName, value.SupportValueList[value.nCurValue]);
            }
        }

        /// <summary>
        /// The assigned number is ignored; every assignment sends one TriggerSoftware command.
        /// </summary>
        public int TriggerSoftware
        {
            set
            {
                camera.Parameters.SetCommandValue("TriggerSoftware");
            }
        }
        public bool bIsOpened
        {
            get
            {
                return _bIsOpened;
            }
        }

        /// <summary>
        /// Passes straight through to the open camera, with no check that one is open.
        /// </summary>
        public IParameters Parameters
        {
            get
            {
                return camera.Parameters;
            }
        }
        /// <summary>
        /// May be null; Prepare and IsCustomPropertiesChanged check for that before using its
        /// Parameters.
        /// </summary>
        public IFrameGrabber FrameGrabber
        {
            get
            {
                return camera.FrameGrabber;
            }
        }

        protected override CogToolResultConstants InternalRun(ref string message)
        {
            DebugInfo("MvCameraAcqTool InternalRun");
            // The null check happens before taking the lock; every camera call for the run then
            // happens under cameraLock.
            if (camera == null)
            {
                message = "camera is not opened";
                return CogToolResultConstants.Reject;
            }

            int nRet = 0;
            lock (cameraLock)
            {
                string errorMessage = "";
                // Stored settings are pushed first, so a failure there rejects the run with the
                // message it built, before any frame is taken.
                nRet = SetRunningParameters(ref errorMessage);
                if (nRet != MyCamera.MV_OK)
                {
                    message = errorMessage;
                    return CogToolResultConstants.Reject;
                }
                // Drops frames already queued, so the frame taken next follows AcquisitionStart;
                // the result of the clear is not checked.
                ClearImageBuffer(); 
                camera.Parameters.SetCommandValue("AcquisitionStart");
                nRet = GetOneFrame(); 
            }
            if (MyCamera.MV_OK != nRet)
            {
                message = "Get Image error. nRet:" + nRet.ToString("X");
                // A wait that ends with no frame (MV_E_NODATA) gives Warning and any other failure
                // gives Reject; both carry the hex code in the message.
                if (MyCamera.MV_E_NODATA == nRet)
                {
                    return CogToolResultConstants.Warning;
                }
                return CogToolResultConstants.Reject;
            }

            // Without CopyTwice the output is the very object stored as the input image and put in
            // the current record; with CopyTwice it is a separate copy.
            _OutputImage = _needOutputColorImage ? _InputImageRgb24 : _InputImageGrey8;
            if (_CopyTwice)
            {
                _OutputImage = _needOutputColorImage ? (ICogImage)_InputImageRgb24.Copy(CogImageCopyModeConstants.CopyPixels) : (ICogImage)_InputImageGrey8.Copy();
            }
            // Flags the new output and requests a last-run record, which
            // InternalCreateLastRunRecord fills from OutputImage.
            this.OnChanged(SfOutputImage | SfCreateLastRunRecord);
            return CogToolResultConstants.Accept;
        }
        // Save the current input into the current record.
        protected override void InternalCreateCurrentRecord(ICogRecord newRecord, int currentRecordEnable)
        {
            // Records whichever image the last built frame produced, under the name InputImage;
            // before the first frame that image is null.
            if(_needOutputColorImage)
            {
                newRecord.SubRecords.Add(new CogRecord("InputImage", typeof(ICogImage),
                                                    CogRecordUsageConstants.Result, false,
                                                    _InputImageRgb24, "InputImage"));
            }
            else
            {
                newRecord.SubRecords.Add(new CogRecord("InputImage", typeof(ICogImage),
                                                    CogRecordUsageConstants.Result, false,
                                                    _InputImageGrey8, "InputImage"));
            }
            
        }
        protected override void InternalCreateLastRunRecord(ICogRecord newRecord, int lastRunRecordEnable, int lastRunRecordDiagEnable)
        {
            // Adds the current OutputImage as a run-time record named OutputImage.
            newRecord.SubRecords.Add(new CogRecord("OutputImage", typeof(ICogImage),
                                                    CogRecordUsageConstants.RunTimeUse, false,
                                                    OutputImage, "OutputImage"));
        }
        #endregion Public Methods

        #region MvCameraVppSdk
        public int EnumDeivce(ref MV_CC_DEVICE_INFO_LIST stDeviceList)
        {
            // Fills stDeviceList with the devices the manager finds and returns the SDK code.
            return cameraManager.EnumCamera(ref stDeviceList);
        }
        public int OpenDevice(MV_CC_DEVICE_INFO deviceInfo)
        {
            // Reduces the device info to its serial number and opens by serial.
            return OpenDevice(CameraManager.GetSerialNumber(deviceInfo));
        }
        public int OpenDevice(string serialNum)
        {
            // A null or empty serial returns MV_E_PARAMETER before any device call.
            if (serialNum == null || serialNum.Length == 0)
            {
                return MyCamera.MV_E_PARAMETER;
            }

            int nRet = 0;

            // When a camera is already held it is kept and no other device is opened, whatever
            // serialNum names.
            if (camera == null)
            {
                ICamera stCamera = null;
                nRet = cameraManager.OpenCamera(serialNum, out stCamera);
                if (nRet != MyCamera.MV_OK)
                {
                    return nRet;
                }
                else
                {
                    camera = stCamera as CameraImpl;
                }
            }

            // Seeds the stored settings from the device, but only on the first open after a
            // CloseDevice.
            InitParametersFromCamera();

            _bIsOpened = true;
            // Marks grabbing as on, so the next StopGrabInner calls the camera's StopGrabbing.
            IsGrabbing = true;

            MVCC_STRINGVALUE stSn = new MVCC_STRINGVALUE();
            // The serial read back from the device replaces _CameraSn. If that read fails its code
            // is returned, but the tool stays marked open and grabbing.
            nRet = camera.Parameters.GetStringValue("DeviceSerialNumber", ref stSn);
            if (nRet != MyCamera.MV_OK)
            {
                return nRet;
            }
            _CameraSn = stSn.chCurValue;
            return 0;
        }
        public int CloseDevice()
        {
            // Releases the camera under cameraLock, so an InternalRun in progress finishes its
            // camera calls first.
            lock(cameraLock)
            {
                if(camera != null)
                {
                    cameraManager.CloseCamera(camera);
                    camera = null;
                }
            }
 
            
            // Clearing the custom node lists and the init flag means a reopened camera gets its
            // settings read afresh and no earlier custom nodes are applied. The method always
            // returns MV_OK.
            CameraCustomProperties.Clear();
            FrameGrabberCustomProperties.Clear();
            _bIsOpened = false;
            _isParametersInited = false;
            return MyCamera.MV_OK;
        }
        public int ClearImageBuffer()
        {
            // Returns MV_E_CALLORDER unless the tool is open and has a native camera object;
            // otherwise it passes through the SDK result.
            if (!_bIsOpened)
            {
                return MyCamera.MV_E_CALLORDER;
            }
            if (camera.VPCamera == null)
            {
                return MyCamera.MV_E_CALLORDER;
            }
            return camera.VPCamera.MV_CC_ClearImageBuffer_NET();
        }

        #endregion MvCameraVppSdk 

        #region Properties

        public bool IsPreamGain()
        {
            // Returns true only when the PreampGain node reports read-write or write-only access.
            // A missing camera or a failed query gives false, and the gain code then uses the
            // float Gain node instead.
            if((camera == null) || (camera.VPCamera == null))
            {
                return false; 
            }

            MV_XML_AccessMode pAccessMode = MV_XML_AccessMode.AM_NI;
            int  nRet = camera.VPCamera.MV_XML_GetNodeAccessMode_NET("PreampGain", ref pAccessMode);
            if(nRet != MyCamera.MV_OK)
            {
                return false;
            }
            if(pAccessMode == MV_XML_AccessMode.AM_RW || pAccessMode == MV_XML_AccessMode.AM_WO)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Compares the live node value with the stored text. A failed read counts as unchanged,
        /// and a command always counts as changed, so any command node in a list makes
        /// IsCustomPropertiesChanged true on every run.
        /// </summary>
        private bool IsPropertyChanged(IParameters parameters, NodeInfo item)
        { 
            if(parameters == null || item == null)
            {
                return false;
            }
            int nRet = 0;
            switch (item.NodeType)
            {
                case MV_XML_InterfaceType.IFT_IInteger:
                    MVCC_INTVALUE_EX stlIntValue = new MVCC_INTVALUE_EX();
                    nRet = parameters.GetIntValue(item.NodeName, ref stlIntValue);
                    if (nRet != MyCamera.MV_OK)
                    {
                        break;
                    }
                    // Integers are compared as decimal text: a read of 1280 matches "1280" but not
                    // "1280.0" or " 1280".
                    if (stlIntValue.nCurValue.ToString().Equals(item.NodeValue))
                    {
                        break;
                    }
                    return true;

                case MV_XML_InterfaceType.IFT_IBoolean:
                    bool bValue = false;
                    nRet = parameters.GetBoolValue(item.NodeName, ref bValue);
                    if (nRet != MyCamera.MV_OK)
                    {
                        break;
                    }
                    // The stored text only matches in the capitalisation bool.ToString produces,
                    // "True" or "False".
                    if (bValue.ToString().Equals(item.NodeValue))
                    {
                        break;
                    }
                    return true;
                case MV_XML_InterfaceType.IFT_ICommand:
                    return true;
                case MV_XML_InterfaceType.IFT_IFloat:
                    MVCC_FLOATVALUE stFValue = new MVCC_FLOATVALUE();
                    nRet = parameters.GetFloatValue(item.NodeName, ref stFValue);
                    if (nRet != MyCamera.MV_OK)
                    {
                        break;
                    }
                    // float.Epsilon is the smallest positive float, so this is in effect an exact
                    // comparison: a read of 10.0 against "10.0001" counts as changed. Stored text
                    // that does not parse makes float.Parse throw out of this method.
                    if (!(Math.Abs(stFValue.fCurValue - float.Parse(item.NodeValue)) > float.Epsilon))
                    {
                        break;
                    }
                    return true;
                case MV_XML_InterfaceType.IFT_IString:
                    MVCC_STRINGVALUE stStrValue = new MVCC_STRINGVALUE();
                    nRet = parameters.GetStringValue(item.NodeName, ref stStrValue);
                    if (nRet != MyCamera.MV_OK)
                    {
                        break;
                    }
                    if (stStrValue.chCurValue.Equals( item.NodeValue))
                    {
                        break;
                    }
                    return true;
                case MV_XML_InterfaceType.IFT_IEnumeration:
                    MVCC_ENUMVALUE stEnumValue = new MVCC_ENUMVALUE();
                    // The numeric enumeration value is turned into its symbolic name. Trailing NUL
                    // characters are trimmed from the fixed byte buffer before it is compared with
                    // the stored name.
                    nRet = parameters.GetEnumValue(item.NodeName, ref stEnumValue);
                    MVCC_ENUMENTRY stEnumEntry = new MVCC_ENUMENTRY();
                    stEnumEntry.nValue = stEnumValue.nCurValue;
                    parameters.GetEnumEntrySymbolic(item.NodeName, ref stEnumEntry);
                    if (nRet != MyCamera.MV_OK)
                    {
                        break;
                    }
                    if (Encoding.UTF8.GetString(stEnumEntry.chSymbolic).TrimEnd(new char[1]).Equals(item.NodeValue))
                    {
                        break;
                    }
                    return true;
                case MV_XML_InterfaceType.IFT_IValue:
                case MV_XML_InterfaceType.IFT_IPort:
                    break;
            }

            // Failed reads, IValue, IPort and any type not listed above all end here as unchanged.
            return false;
        }
        private bool IsCustomPropertiesChanged()
        {
            // Returns false when the tool is not open. Otherwise it returns at the first changed
            // node, checking the camera list before the frame-grabber list.
            if(!_bIsOpened)
            {
                return false;
            }

            foreach (var custItem in CameraCustomProperties)
            {
                if (IsPropertyChanged(Parameters, custItem))
                {
                    return true;
                }  
            }
            
            if(FrameGrabber != null)
            {
                foreach (var grabItem in FrameGrabberCustomProperties)
                {
                    if (IsPropertyChanged(FrameGrabber.Parameters, grabItem))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Stops grabbing, then writes every camera node and then every frame-grabber node in list
        /// order. It stops at the first failure, with RunError naming the node, its value and the
        /// hex code. Grabbing is not restarted here; SetRunningParamWithStopGrab restarts it in its
        /// finally block, and a direct caller resumes it with StartGrabbing.
        /// </summary>
        public int Prepare()
        {
            int nRet = MyCamera.MV_OK;
            StopGrabInner(); 
            if (camera != null)
            {
                foreach (var item in CameraCustomProperties)
                {
                    nRet = SetProperty(camera.Parameters, item);
                    if(nRet != MyCamera.MV_OK)
                    {
                        RunError = string.Format("Set {0} to {1} failed, {2:X}", item.NodeName, item.NodeValue, nRet);
                        return nRet;
                    }
                }

            }
            if (FrameGrabber != null)
            {
                foreach (var item in FrameGrabberCustomProperties)
                {
                    nRet = SetProperty(FrameGrabber.Parameters, item);
                    if (nRet != MyCamera.MV_OK)
                    {
                        RunError = string.Format("Set {0} to {1} failed, {2:X}", item.NodeName, item.NodeValue, nRet);
                        return nRet;
                    }
                }
            }
            return nRet;
        }
        public int StartGrabbing()
        {
            return StartGrabInner();
        }

        public int StopGrabbing()
        {
            return StopGrabInner();
        }

        /// <summary>
        /// Parses the stored text into the node's type and writes it. Text that fails to parse, or
        /// a null item, is caught and returned as MV_E_PARAMETER. IValue, IBase, IEnumEntry and
        /// IPort have no writer here and return MV_OK without a write.
        /// </summary>
        private int SetProperty(IParameters parameters, NodeInfo item)
        {
            int nRet = MyCamera.MV_OK;
            if (parameters == null)
            {
                return MyCamera.MV_E_CALLORDER;
            }
            try
            {
                switch (item.NodeType)
                {
                    case MV_XML_InterfaceType.IFT_IInteger:
                        nRet = parameters.SetIntValue(item.NodeName, long.Parse(item.NodeValue));
                        return nRet;
                    case MV_XML_InterfaceType.IFT_IBoolean:
                        nRet = parameters.SetBoolValue(item.NodeName, bool.Parse(item.NodeValue));
                        return nRet;
                    case MV_XML_InterfaceType.IFT_ICommand:
                        nRet = parameters.SetCommandValue(item.NodeName);
                        return nRet;
                    case MV_XML_InterfaceType.IFT_IFloat:
                        nRet = parameters.SetFloatValue(item.NodeName, float.Parse(item.NodeValue));
                        return nRet;
                    case MV_XML_InterfaceType.IFT_IString:
                        nRet = parameters.SetStringValue(item.NodeName, item.NodeValue);
                        return nRet;
                    case MV_XML_InterfaceType.IFT_IEnumeration:
                        // Enumerations are written by symbolic name, which is also the form
                        // IsPropertyChanged compares.
                        nRet = parameters.SetEnumValueByString(item.NodeName, item.NodeValue);
                        return nRet;
                    case MV_XML_InterfaceType.IFT_IValue:
                        break;
                    case MV_XML_InterfaceType.IFT_IBase:
                        break;
                    case MV_XML_InterfaceType.IFT_IEnumEntry:
                        break;
                    case MV_XML_InterfaceType.IFT_IPort:
                        break;
                }
            }
            catch (Exception)
            {
                return MyCamera.MV_E_PARAMETER;
            }
            return nRet;
        }
        /// <summary>
        /// Allocates native memory the size of the enumeration feature struct for the SDK to fill,
        /// copies the struct back, and frees the memory before returning. After a failed query only
        /// KeyName is set.
        /// </summary>
        private EnumInfo GetEnumInfo(string strKey)
        {
            EnumInfo _enumInfo = new EnumInfo();
            _enumInfo.KeyName = strKey;
            MV_XML_NODE_FEATURE stNode = new MV_XML_NODE_FEATURE();
            int nSize = Marshal.SizeOf(new MV_XML_FEATURE_Enumeration());
            IntPtr pFeature = Marshal.AllocHGlobal(nSize);

            stNode.enType = MV_XML_InterfaceType.IFT_IEnumeration;
            stNode.strName = _enumInfo.KeyName;
            int nRet = camera.VPCamera.MV_XML_GetNodeFeature_NET(ref stNode, pFeature);
            if (MyCamera.MV_OK == nRet)
            {
                MV_XML_FEATURE_Enumeration stEnumFeature = (MV_XML_FEATURE_Enumeration)Marshal.PtrToStructure(pFeature, typeof(MV_XML_FEATURE_Enumeration));
                // nSymbolicNum bounds the loop, and the entry equal to strCurrentSymbolic supplies
                // nCurValue.
                for (int i = 0; i < stEnumFeature.nSymbolicNum; i++)
                {
                    _enumInfo.SupportValueList.Add(stEnumFeature.strSymbolic[i].str);
                    if (stEnumFeature.strSymbolic[i].str == stEnumFeature.strCurrentSymbolic)
                    {
                        _enumInfo.nCurValue = i;
                    }
                }
            }
            Marshal.FreeHGlobal(pFeature);
            pFeature = IntPtr.Zero;
            return _enumInfo;
        }
        /// <summary>
        /// Waits up to Timeout for one frame, decodes HB data when the camera reports that mode,
        /// and converts to Mono8 or BGR8 when the frame is not already in the wanted layout. It
        /// then builds a new VisionPro image from the pixels. Every path, including a failed get,
        /// ends at Handle, which unpins the managed arrays and returns the frame buffer to the SDK.
        /// The result is the code of the step that failed, or MV_OK.
        /// </summary>
        private int GetOneFrame()
        {
            int nRet = 0;
            MV_FRAME_OUT stFrameOut = new MV_FRAME_OUT();
            bool bConvert = false;
            MV_CC_HB_DECODE_PARAM stHBDecode = new MV_CC_HB_DECODE_PARAM();
            // The decode and conversion arrays stay pinned while native code writes to them and
            // the frame is built from them; Handle frees the pins.
            GCHandle hHBByteArray = new GCHandle();
            GCHandle hConvertByteArray = new GCHandle();
            Stopwatch _sw = new Stopwatch();
            _sw.Start();
            nRet = camera.VPCamera.MV_CC_GetImageBuffer_NET(ref stFrameOut, Timeout);
            DebugInfo("MV_CC_GetImageBuffer_NET, nRet: " + nRet.ToString()+ " Width:" + stFrameOut.stFrameInfo.nWidth + " Height:" + stFrameOut.stFrameInfo.nHeight + " FrameNum:" + stFrameOut.stFrameInfo.nFrameNum.ToString() + " cost:" + _sw.ElapsedMilliseconds.ToString());
            if (MyCamera.MV_OK == nRet)
            {
                MV_FRAME_OUT_INFO_EX stFrameInfo = stFrameOut.stFrameInfo;

                MVCC_ENUMVALUE stEnumValue = new MVCC_ENUMVALUE();
                // If the compression mode cannot be read, the frame is treated as uncompressed.
                int nCompressionRet = camera.VPCamera.MV_CC_GetEnumValue_NET("ImageCompressionMode", ref stEnumValue);
                // HB lossless compression
                if (nCompressionRet == MyCamera.MV_OK && 2u == stEnumValue.nCurValue)
                {
                    bConvert = true;

                    // The first decode target assumes 4 bytes per pixel, so a 2448 x 2048 frame
                    // asks for 20,054,016 bytes; the array is reused for as long as later frames
                    // fit.
                    uint nHBDecodeNeedSize = (uint)stFrameOut.stFrameInfo.nWidth * (uint)stFrameOut.stFrameInfo.nHeight * 4;
                    if (nHBDecodeSize < nHBDecodeNeedSize)
                    {
                        HBByteArray = new byte[nHBDecodeNeedSize];
                        if (HBByteArray == null)
                        {
                            nRet = MyCamera.MV_E_RESOURCE;
                            goto Handle;
                        }
                        nHBDecodeSize = nHBDecodeNeedSize;
                    }
                    // Pinned so the native decoder can write through the raw address; the handle
                    // is freed at Handle.
                    hHBByteArray = GCHandle.Alloc(HBByteArray, GCHandleType.Pinned);
                    IntPtr pDstPointer = Marshal.UnsafeAddrOfPinnedArrayElement(HBByteArray, 0);

                    stHBDecode.pSrcBuf = stFrameOut.pBufAddr;
                    stHBDecode.nSrcLen = stFrameOut.stFrameInfo.nFrameLen;
                    stHBDecode.pDstBuf = pDstPointer;
                    stHBDecode.nDstBufSize = nHBDecodeSize;
                    nRet = camera.VPCamera.MV_CC_HB_Decode_NET(ref stHBDecode);
                    if (MyCamera.MV_OK != nRet)
                    {
                        // On MV_E_BUFOVER the decoder reports the length it needs in nDstBufLen;
                        // the array is reallocated to that size and decoding is retried once. Any
                        // other failure, or a second failure, ends the frame with that code.
                        if (MyCamera.MV_E_BUFOVER == nRet)
                        {
                            DebugInfo("MV_CC_HB_Decode_NET buffer overflow,try again");
                            nHBDecodeSize = stHBDecode.nDstBufLen;
                            hHBByteArray.Free();
                            HBByteArray = new byte[nHBDecodeSize];
                            if (HBByteArray == null)
                            {
                                nRet = MyCamera.MV_E_RESOURCE;
                                goto Handle;
                            }
                            hHBByteArray = GCHandle.Alloc(HBByteArray, GCHandleType.Pinned);
                            pDstPointer = Marshal.UnsafeAddrOfPinnedArrayElement(HBByteArray, 0);
                            stHBDecode.nDstBufSize = stHBDecode.nDstBufLen;
                            stHBDecode.pDstBuf = pDstPointer;
                            nRet = camera.VPCamera.MV_CC_HB_Decode_NET(ref stHBDecode);
                            if (MyCamera.MV_OK != nRet)
                            {
                                DebugInfo("MV_CC_HB_Decode_NET failed again" + nRet.ToString("X"));
                                goto Handle;
                            }
                            DebugInfo("MV_CC_HB_Decode_NET success");
                        }
                        else
                        {
                            DebugInfo("MV_CC_HB_Decode_NET failed" + nRet.ToString("X"));
                            goto Handle;
                        }
                    }
                    else
                    {
                        DebugInfo("MV_CC_HB_Decode_NET success");
                    }
                }

                IntPtr pTemp = IntPtr.Zero; 
                // After decoding, the pixel type and size come from the decoder rather than from
                // the compressed frame's header.
                if (bConvert)
                {
                    pTemp = stHBDecode.pDstBuf;
                    stFrameInfo.enPixelType = stHBDecode.enDstPixelType;
                    stFrameInfo.nWidth = (ushort)stHBDecode.nWidth;
                    stFrameInfo.nHeight = (ushort)stHBDecode.nHeight;
                }
                else
                {
                    pTemp = stFrameOut.pBufAddr;
                }
                DebugInfo("HB decode end cost:" + _sw.ElapsedMilliseconds.ToString());
                // Grey and PlanarRGB8 fix the choice. Unknown picks colour for the Bayer, YUV and
                // 8-bit RGB/BGR formats that IsColorPixelFormat lists, and grey for every other
                // type, such as Mono10.
                if (_outputPixelFormat == CogImagePixelFormatConstants.Grey)
                {
                    _needOutputColorImage = false;
                }
                else if (_outputPixelFormat == CogImagePixelFormatConstants.PlanarRGB8)
                {
                    _needOutputColorImage = true;
                }
                if (_outputPixelFormat == CogImagePixelFormatConstants.Unknown)
                {
                    _needOutputColorImage = IsColorPixelFormat(stFrameInfo.enPixelType);
                }
                // Conversion is skipped only when the frame is already BGR8_Packed for colour or
                // Mono8 for grey; pTemp then still points at the SDK frame or the decode buffer.
                if ((_needOutputColorImage && stFrameInfo.enPixelType != MvGvspPixelType.PixelType_Gvsp_BGR8_Packed)
                    || (!_needOutputColorImage && stFrameInfo.enPixelType != MvGvspPixelType.PixelType_Gvsp_Mono8))

                {
                    uint nAlignWidth = stFrameInfo.nExtendWidth;
                    uint nAlignHeight = stFrameInfo.nExtendHeight;
                    // The size uses the extended width and height at 3 bytes per pixel for colour
                    // or 1 for grey, so a 1280 x 1024 colour frame needs 3,932,160 bytes.
                    uint nConvertDataSize = nAlignWidth * nAlignHeight;
                    nConvertDataSize *= (uint)(_needOutputColorImage ? 3 : 1);
 
                    if (nConvertByteSize < nConvertDataSize)
                    {
                        ConvertByteArray = new byte[nConvertDataSize];
                        if (ConvertByteArray == null)
                        {
                            nRet = MyCamera.MV_E_RESOURCE;
                            goto Handle;
                        }
                        nConvertByteSize = nConvertDataSize;
                    }
                    // Stays pinned through the conversion and the image build below, because pTemp
                    // then points inside this array.
                    hConvertByteArray = GCHandle.Alloc(ConvertByteArray, GCHandleType.Pinned);

                    if (_needOutputColorImage)
                    {
                        IntPtr pDstPointer = Marshal.UnsafeAddrOfPinnedArrayElement(ConvertByteArray, 0);
                        nRet = ConvertToBGR(
                            camera.VPCamera,
                            pTemp,
                            stFrameInfo.nExtendHeight,
                            stFrameInfo.nExtendWidth,
                            stFrameInfo.enPixelType,
                            pDstPointer);

                        if (MyCamera.MV_OK != nRet)
                        {
                            goto Handle;
                        }
                        pTemp = pDstPointer;
                    }
                    else if (!_needOutputColorImage)
                    {

                        IntPtr pDstPointer = Marshal.UnsafeAddrOfPinnedArrayElement(ConvertByteArray, 0);

                        nRet = ConvertToMono8(
                            camera.VPCamera,
                            pTemp,
                            pDstPointer,
                            stFrameInfo.nExtendHeight,
                            stFrameInfo.nExtendWidth,
                            stFrameInfo.enPixelType);
                        if (MyCamera.MV_OK != nRet)
                        {
                            goto Handle;
                        }
                        pTemp = pDstPointer;

                    }
                    else
                    {
                        nRet = MyCamera.MV_E_SUPPORT;
                        DebugInfo("support format, outputColor:" + _needOutputColorImage + "PixelType:" + stFrameInfo.enPixelType);
                    }

                }
                DebugInfo("Convert end cost:" + _sw.ElapsedMilliseconds.ToString());
                if (_needOutputColorImage)
                {
                    // Format24bppRgb stores each pixel's bytes as B, G, R, the order of
                    // BGR8_Packed, so no channel swap is needed; the stride is 3 bytes for each
                    // pixel of nWidth.
                    int stride = stFrameInfo.nWidth * 3;
                    Bitmap img = new Bitmap(stFrameInfo.nWidth, stFrameInfo.nHeight, stride, PixelFormat.Format24bppRgb, pTemp);
                    _InputImageRgb24 = new CogImage24PlanarColor(img);
                    // The colour image holds its own copy of the pixels, so the Bitmap is released.
                    img.Dispose();
                    DebugInfo("Convert to  CogImage24PlanarColor cost: " + _sw.ElapsedMilliseconds.ToString());
                    _InputImageGrey8 = null;
                    // Each built frame flags a new input image and requests a current record,
                    // which InternalCreateCurrentRecord fills.
                    OnChanged(SfInputImage | SfCreateCurrentRecord);
                    DebugInfo("OnChanged SfInputImage CogImage24PlanarColor cost: " + _sw.ElapsedMilliseconds.ToString());
                }
                else
                {
                    // The root is built over pTemp, which still points into the SDK frame or a
                    // reused array. _InputImageGrey8 is set from a Copy taken before Handle
                    // returns the frame buffer.
                    CogImage8Root cogImage8Root = new CogImage8Root();
                    cogImage8Root.Initialize(stFrameInfo.nWidth, stFrameInfo.nHeight, pTemp, stFrameInfo.nWidth, null);
                    DebugInfo("cogImage8Root Initialize cost" + _sw.ElapsedMilliseconds.ToString());
                    CogImage8Grey cogImage8Grey = new CogImage8Grey();
                    cogImage8Grey.SetRoot(cogImage8Root);
                    DebugInfo("cogImage8Root SetRoot cost" + _sw.ElapsedMilliseconds.ToString());
                    _InputImageGrey8 = (CogImage8Grey)cogImage8Grey.Copy();
                    DebugInfo("cogImage8Root Copy cost" + _sw.ElapsedMilliseconds.ToString());
                    _InputImageRgb24 = null;
                    OnChanged(SfInputImage | SfCreateCurrentRecord);
                    DebugInfo("OnChanged cost" + _sw.ElapsedMilliseconds.ToString());
                }
                // A full garbage collection follows every built frame, which adds to the time of
                // each run.
                GC.Collect();

            }
        // Reached both by falling through and by goto. Pins are freed only if they were allocated,
        // and the frame buffer is freed even after a failed get. The result of the free is only
        // traced; the method returns nRet.
        Handle:
            //释放图像
            if (hHBByteArray.IsAllocated)
            {
                hHBByteArray.Free();
            }
            if (hConvertByteArray.IsAllocated)
            {
                hConvertByteArray.Free();
            }

            int nFreeRet = camera.VPCamera.MV_CC_FreeImageBuffer_NET(ref stFrameOut);
            DebugInfo("MV_CC_FreeImageBuffer_NET " + nFreeRet.ToString() + " cost: " + _sw.ElapsedMilliseconds.ToString());
            return nRet;
        }
        /// <summary>
        /// Asks the SDK to convert width x height pixels of nPixelType at pInData into Mono8 at
        /// pOutData; a null pointer gives MV_E_PARAMETER before the call.
        /// </summary>
        private int ConvertToMono8(object obj, IntPtr pInData, IntPtr pOutData, uint nHeight, uint nWidth, MvGvspPixelType nPixelType)
        {
            if (IntPtr.Zero == pInData || IntPtr.Zero == pOutData)
            {
                return MyCamera.MV_E_PARAMETER;
            }

            int nRet = 0;
            MyCamera device = obj as MyCamera;

            MV_CC_PIXEL_CONVERT_PARAM_EX stPixelConvertParam = new MV_CC_PIXEL_CONVERT_PARAM_EX();
            // ch:上传图像 | en: Upload image
            stPixelConvertParam.pSrcData = pInData;
            if (IntPtr.Zero == stPixelConvertParam.pSrcData)
            {
                return MyCamera.MV_E_PARAMETER;
            }

            stPixelConvertParam.nWidth = nWidth;
            stPixelConvertParam.nHeight = nHeight;
            stPixelConvertParam.enSrcPixelType = nPixelType;
            // For example, a bit field of 16 at 640 x 480 gives 614,400 source bytes.
            stPixelConvertParam.nSrcDataLen = (nWidth * nHeight * ((uint)nPixelType >> 16 & 0x00ff)) >> 3;
            stPixelConvertParam.nDstBufferSize = (nWidth * nHeight * (0x0018) >> 3);
            stPixelConvertParam.pDstBuffer = pOutData;
            stPixelConvertParam.enDstPixelType = MvGvspPixelType.PixelType_Gvsp_Mono8;
            // This later assignment is the size actually passed: one byte per pixel, which matches
            // the grey buffer GetOneFrame allocates.
            stPixelConvertParam.nDstBufferSize = nWidth * nHeight;
            nRet = device.MV_CC_ConvertPixelTypeEx_NET(ref stPixelConvertParam);
            if (MyCamera.MV_OK != nRet)
            {
                return nRet;
            }
            return nRet;

        }
        /// <summary>
        /// Makes the same SDK call as ConvertToMono8, with BGR8_Packed as the target.
        /// </summary>
        private int ConvertToBGR(object obj, IntPtr pSrc, uint nHeight, uint nWidth, MvGvspPixelType nPixelType, IntPtr pDst)
        {

            if (IntPtr.Zero == pSrc || IntPtr.Zero == pDst)
            {
                return MyCamera.MV_E_PARAMETER;
            }

            int nRet = 0;
            MyCamera device = obj as MyCamera;

            MV_CC_PIXEL_CONVERT_PARAM_EX stPixelConvertParam = new MV_CC_PIXEL_CONVERT_PARAM_EX();

            // ch:上传图像 | en: Upload image
            stPixelConvertParam.pSrcData = pSrc;
            if (IntPtr.Zero == stPixelConvertParam.pSrcData)
            {
                return MyCamera.MV_E_PARAMETER;
            }

            stPixelConvertParam.nWidth = nWidth;
            stPixelConvertParam.nHeight = nHeight;
            stPixelConvertParam.enSrcPixelType = nPixelType;
            uint nSrcPixelTypeValue = (uint)nPixelType;
            // As in ConvertToMono8, bits per pixel are multiplied in before dividing by 8, so
            // packed 10- and 12-bit formats (a field of 12) count 1.5 bytes per pixel. A field of
            // 24 at 1280 x 1024 gives 3,932,160 bytes.
            uint nSrcBitCnt = (nSrcPixelTypeValue >> 16) & 0x00ff;
            stPixelConvertParam.nSrcDataLen = (nWidth * nHeight * nSrcBitCnt) >> 3;
            stPixelConvertParam.nDstBufferSize = (nWidth * nHeight * (0x0018) >> 3);
            stPixelConvertParam.pDstBuffer = pDst;
            stPixelConvertParam.enDstPixelType = MvGvspPixelType.PixelType_Gvsp_BGR8_Packed;
            // This final assignment is the destination size actually passed: three bytes per
            // pixel, as GetOneFrame allocates for colour.
            stPixelConvertParam.nDstBufferSize = nWidth * nHeight * 3;
            nRet = device.MV_CC_ConvertPixelTypeEx_NET(ref stPixelConvertParam);
            if (MyCamera.MV_OK != nRet)
            {
                return nRet;
            }
            return MyCamera.MV_OK;
        }
        private bool IsMonoPixelFormat(MvGvspPixelType enType)
        {
            // True only for the six mono formats listed.
            switch (enType)
            {
                case MvGvspPixelType.PixelType_Gvsp_Mono8:
                case MvGvspPixelType.PixelType_Gvsp_Mono10:
                case MvGvspPixelType.PixelType_Gvsp_Mono10_Packed:
                case MvGvspPixelType.PixelType_Gvsp_Mono12:
                case MvGvspPixelType.PixelType_Gvsp_Mono12_Packed:
                case MvGvspPixelType.PixelType_Gvsp_Mono16:

                    return true;

                default:

                    return false;
            }
        }
        private bool IsColorPixelFormat(MvGvspPixelType enType)
        {
            // Consulted when OutputPixelFormat is Unknown: the listed Bayer, YUV422 and 8-bit
            // RGB/BGR/RGBA/BGRA types select colour output, and every other type selects grey. A
            // BGR8_Packed frame therefore needs no conversion.
            switch (enType)
            {
                case MvGvspPixelType.PixelType_Gvsp_BayerGR8:
                case MvGvspPixelType.PixelType_Gvsp_BayerRG8:
                case MvGvspPixelType.PixelType_Gvsp_BayerGB8:
                case MvGvspPixelType.PixelType_Gvsp_BayerBG8:
                case MvGvspPixelType.PixelType_Gvsp_BayerRBGG8:
                case MvGvspPixelType.PixelType_Gvsp_BayerGR10:
                case MvGvspPixelType.PixelType_Gvsp_BayerRG10:
                case MvGvspPixelType.PixelType_Gvsp_BayerGB10:
                case MvGvspPixelType.PixelType_Gvsp_BayerBG10:
                case MvGvspPixelType.PixelType_Gvsp_BayerGR12:
                case MvGvspPixelType.PixelType_Gvsp_BayerRG12:
                case MvGvspPixelType.PixelType_Gvsp_BayerGB12:
                case MvGvspPixelType.PixelType_Gvsp_BayerBG12:
                case MvGvspPixelType.PixelType_Gvsp_BayerGR10_Packed:
                case MvGvspPixelType.PixelType_Gvsp_BayerRG10_Packed:
                case MvGvspPixelType.PixelType_Gvsp_BayerGB10_Packed:
                case MvGvspPixelType.PixelType_Gvsp_BayerBG10_Packed:
                case MvGvspPixelType.PixelType_Gvsp_BayerGR12_Packed:
                case MvGvspPixelType.PixelType_Gvsp_BayerRG12_Packed:
                case MvGvspPixelType.PixelType_Gvsp_BayerGB12_Packed:
                case MvGvspPixelType.PixelType_Gvsp_BayerBG12_Packed:
                case MvGvspPixelType.PixelType_Gvsp_BayerGR16:
                case MvGvspPixelType.PixelType_Gvsp_BayerRG16:
                case MvGvspPixelType.PixelType_Gvsp_BayerGB16:
                case MvGvspPixelType.PixelType_Gvsp_BayerBG16:
                case MvGvspPixelType.PixelType_Gvsp_YUV422_Packed:
                case MvGvspPixelType.PixelType_Gvsp_YUV422_YUYV_Packed:
                case MvGvspPixelType.PixelType_Gvsp_RGB8_Packed:
                case MvGvspPixelType.PixelType_Gvsp_BGR8_Packed:
                case MvGvspPixelType.PixelType_Gvsp_RGBA8_Packed:
                case MvGvspPixelType.PixelType_Gvsp_BGRA8_Packed:
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Every trace message in the class passes through here; with an empty body, the text built
        /// for it has no effect on any result.
        /// </summary>
        private void DebugInfo(string strInfo)
        {
        }

        /// <summary>
        /// Copies the region, exposure mode and time, and gain from the camera into the stored
        /// settings, once per open. Any value whose read fails keeps what was already stored, such
        /// as a deserialized value.
        /// </summary>
        private void InitParametersFromCamera()
        {
            if ((camera == null) || (camera.VPCamera == null))
            {
                return; 
            }
            if(_isParametersInited)
            {
                return;
            }

            MVCC_INTVALUE_EX stlIntValue = new MVCC_INTVALUE_EX();
            MVCC_FLOATVALUE stFValue = new MVCC_FLOATVALUE();
            MVCC_ENUMVALUE stEnumValue = new MVCC_ENUMVALUE();
            int nRet = 0;
            nRet = camera.VPCamera.MV_CC_GetIntValueEx_NET("Width", ref stlIntValue);
            if (MyCamera.MV_OK == nRet)
            {
                ImageWidth = stlIntValue.nCurValue;
            }
          
            nRet = camera.VPCamera.MV_CC_GetIntValueEx_NET("Height", ref stlIntValue);
            if (MyCamera.MV_OK == nRet)
            {
                ImageHeight = stlIntValue.nCurValue;
            }
            nRet = camera.VPCamera.MV_CC_GetIntValueEx_NET("OffsetX", ref stlIntValue);
            if (MyCamera.MV_OK == nRet)
            {
                OffsetX = stlIntValue.nCurValue;
            }
            nRet = camera.VPCamera.MV_CC_GetIntValueEx_NET("OffsetY", ref stlIntValue);
            if (MyCamera.MV_OK == nRet)
            {
                OffsetY = stlIntValue.nCurValue;
            }

            nRet = camera.VPCamera.MV_CC_GetEnumValue_NET("ExposureAuto", ref stEnumValue);
            if (MyCamera.MV_OK == nRet)
            {
                // Only continuous auto-exposure reads as true; any other mode reads as false, and
                // the next run then writes Off.
                AutoExposure = stEnumValue.nCurValue == (uint)MV_CAM_EXPOSURE_AUTO_MODE.MV_EXPOSURE_AUTO_MODE_CONTINUOUS;
            }
            nRet = camera.VPCamera.MV_CC_GetFloatValue_NET("ExposureTime", ref stFValue);
            if (MyCamera.MV_OK == nRet)
            {
                ExposureTime = stFValue.fCurValue;
            }

            // Exactly one gain source is read: the PreampGain enumeration when that node is
            // writable, otherwise the float Gain node.
            if (IsPreamGain())
            {
                nRet = camera.VPCamera.MV_CC_GetEnumValue_NET("PreampGain", ref stEnumValue);
                if (MyCamera.MV_OK == nRet)
                {
                    PreampGain = stEnumValue.nCurValue;
                }

            }
            else 
            {
                nRet = camera.VPCamera.MV_CC_GetFloatValue_NET("Gain", ref stFValue);
                if (MyCamera.MV_OK == nRet)
                {
                    AnalogGain = stFValue.fCurValue;
                }
            }
            _isParametersInited = true;
        }

        /// <summary>
        /// Writes the stored exposure mode, exposure time and gain only where they differ from the
        /// camera, then hands the region and custom nodes to SetRunningParamWithStopGrab. A failed
        /// read skips that setting without error; a failed write returns its code, with
        /// ErrorMessage naming the node and the hex result.
        /// </summary>
        private int SetRunningParameters(ref string ErrorMessage)
        {
         
            if ((camera == null) || (camera.VPCamera == null))
            {
                return MyCamera.MV_E_CALLORDER;
            }

            int nRet = 0;
            MVCC_FLOATVALUE stFValue = new MVCC_FLOATVALUE();
            MVCC_ENUMVALUE stEnumValue = new MVCC_ENUMVALUE();
            //曝光时间
            int nAuto = AutoExposure ? (int)MV_CAM_EXPOSURE_AUTO_MODE.MV_EXPOSURE_AUTO_MODE_CONTINUOUS : (int)MV_CAM_EXPOSURE_AUTO_MODE.MV_EXPOSURE_AUTO_MODE_OFF;
            nRet = camera.VPCamera.MV_CC_GetEnumValue_NET("ExposureAuto", ref stEnumValue);
            if (MyCamera.MV_OK == nRet
                && nAuto != stEnumValue.nCurValue)
            {
                nRet = camera.VPCamera.MV_CC_SetEnumValue_NET("ExposureAuto", Convert.ToUInt32(nAuto));

                if (MyCamera.MV_OK != nRet)
                {
                    ErrorMessage = string.Format("Set ExposureAuto to {0}, result {1}", nAuto, nRet.ToString("X"));
                    return nRet;
                }

            }
            // Exposure time is written only in manual mode and only when its node reports
            // read-write access; otherwise the node is left alone.
            if (!AutoExposure)
            {
                MV_XML_AccessMode pAccessMode = MV_XML_AccessMode.AM_NA;
                camera.Parameters.GetNodeAccessMode("ExposureTime", ref pAccessMode);
                if(pAccessMode == MV_XML_AccessMode.AM_RW)
                {
                    nRet = camera.VPCamera.MV_CC_GetFloatValue_NET("ExposureTime", ref stFValue);
                    // ExposureTime is a double while the camera value is a float, so a value a
                    // float cannot hold exactly, such as 1.1, compares unequal and is written
                    // again on each run.
                    if (MyCamera.MV_OK == nRet
                        && ExposureTime != stFValue.fCurValue)
                    {
                        nRet = camera.VPCamera.MV_CC_SetFloatValue_NET("ExposureTime", Convert.ToSingle(ExposureTime));
                        if (MyCamera.MV_OK != nRet)
                        {
                            ErrorMessage = string.Format("Set ExposureTime to {0}, result {1}", ExposureTime, nRet.ToString("X"));
                            return nRet;
                        }
                    }

                }
               
            }
            //增益
            if (IsPreamGain())
            {
                // With a writable PreampGain node, the PreampGain field is written and AnalogGain
                // is not.
                nRet = camera.VPCamera.MV_CC_GetEnumValue_NET("PreampGain", ref stEnumValue);
                if (MyCamera.MV_OK == nRet
                    && PreampGain != stEnumValue.nCurValue)
                {
                    nRet = camera.VPCamera.MV_CC_SetEnumValue_NET("PreampGain", PreampGain);
                    if (MyCamera.MV_OK != nRet)
                    {
                        ErrorMessage = string.Format("Set PreampGain to {0}, result {1}", PreampGain, nRet.ToString("X"));
                        return nRet;
                    }
                }

            }
            else
            {
                //增益
                nRet = camera.VPCamera.MV_CC_GetFloatValue_NET("Gain", ref stFValue);
                if (MyCamera.MV_OK == nRet
                    && AnalogGain != stFValue.fCurValue)
                {
                    nRet = camera.VPCamera.MV_CC_SetFloatValue_NET("Gain", Convert.ToSingle(AnalogGain));
                    if (MyCamera.MV_OK != nRet)
                    {
                        ErrorMessage = string.Format("Set Gain to {0}, result {1}", AnalogGain, nRet.ToString("X"));
                        return nRet;
                    }
                }
            }
            // The region and the custom nodes come last, since writing them may require grabbing
            // to be stopped.
            nRet = SetRunningParamWithStopGrab(ref ErrorMessage);

            return nRet; 
        }
        private int StopGrabInner()
        {
            // Returns MV_E_CALLORDER without a camera, and MV_OK with no camera call when the tool
            // is not grabbing; IsGrabbing is cleared only when the camera actually stops.
            if (camera == null)
            {
                return MyCamera.MV_E_CALLORDER;
            }
            int nRet = MyCamera.MV_OK;
            if (!IsGrabbing)
            {
                return nRet;
            }
            nRet = camera.StopGrabbing();
            if (MyCamera.MV_OK == nRet)
            {
                IsGrabbing = false;
            }
            return nRet;
        }
        private int StartGrabInner()
        {
            // Mirrors StopGrabInner; after a successful start it sets TLParamsLocked to 1 and does
            // not check the result of that write.
            if ((camera == null) || (camera.VPCamera == null))
            {
                return MyCamera.MV_E_CALLORDER;
            }
            int nRet = MyCamera.MV_OK;
           if(IsGrabbing)
            {
                return nRet;
            }
            nRet = camera.StartGrabbing();  
            if (MyCamera.MV_OK == nRet)
            {
                camera.VPCamera.MV_CC_SetIntValueEx_NET("TLParamsLocked", 1);
                IsGrabbing = true;
            }
            return nRet;
        }
        /// <summary>
        /// Compares Width, Height, OffsetX and OffsetY with the stored values and stops grabbing
        /// before any write, then reapplies all custom nodes when any of them differs. The finally
        /// block restarts grabbing on every path, including early returns and exceptions, which
        /// become MV_E_UNKNOW. ErrorMessage may hold text even on success, but InternalRun reads it
        /// only after a nonzero code.
        /// </summary>
        private int SetRunningParamWithStopGrab(ref string ErrorMessage)
        {
         
            if ((camera == null) || (camera.VPCamera == null))
            {
                return MyCamera.MV_E_CALLORDER;
            }

            int nRet = MyCamera.MV_OK;
            MVCC_INTVALUE_EX stlIntValue = new MVCC_INTVALUE_EX();
            try
            {
                // 设置ROI Width
                nRet = camera.VPCamera.MV_CC_GetIntValueEx_NET("Width", ref stlIntValue);
                if (MyCamera.MV_OK == nRet && stlIntValue.nCurValue != ImageWidth)
                {
                    StopGrabInner();
                    // When the width grows, the stored OffsetX is written before Width, and the
                    // result of that offset write only feeds ErrorMessage. For example, a camera
                    // at width 640 and offset 320 with stored values 1280 and 0 gets OffsetX 0,
                    // then Width 1280, and the later OffsetX check finds nothing to do.
                    if (stlIntValue.nCurValue < ImageWidth)
                    {
                        nRet = camera.VPCamera.MV_CC_SetIntValueEx_NET("OffsetX", OffsetX);
                        ErrorMessage = string.Format("Set OffsetX to {0}, result {1}", OffsetX, nRet.ToString("X"));
                    }
                    nRet = camera.VPCamera.MV_CC_SetIntValueEx_NET("Width", ImageWidth);
                    if (MyCamera.MV_OK != nRet)
                    {
                        ErrorMessage = string.Format("Set Width to {0}, result {1}", ImageWidth, nRet.ToString("X"));
                        return nRet;
                    }
  

                }
                // 设置ROI Height
                nRet = camera.VPCamera.MV_CC_GetIntValueEx_NET("Height", ref stlIntValue);
                if (MyCamera.MV_OK == nRet && stlIntValue.nCurValue != ImageHeight)
                {
                    StopGrabInner();
                    // Height follows the same order, using OffsetY.
                    if (stlIntValue.nCurValue < ImageHeight)
                    {
                        nRet = camera.VPCamera.MV_CC_SetIntValueEx_NET("OffsetY", OffsetY);
                        ErrorMessage = string.Format("Set OffsetY to {0}, result {1}", OffsetY, nRet.ToString("X"));
                    }
                    nRet = camera.VPCamera.MV_CC_SetIntValueEx_NET("Height", ImageHeight);
                    if (MyCamera.MV_OK != nRet)
                    {
                        ErrorMessage = string.Format("Set Height to {0}, result {1}", ImageHeight, nRet.ToString("X"));
                        return nRet;
                    }
                }
                // The offsets are checked again after the sizes, which covers an offset that
                // changed while its size stayed the same.
                nRet = camera.VPCamera.MV_CC_GetIntValueEx_NET("OffsetX", ref stlIntValue);
                if (MyCamera.MV_OK == nRet && stlIntValue.nCurValue != OffsetX)
                {
                    StopGrabInner();
                    nRet = camera.VPCamera.MV_CC_SetIntValueEx_NET("OffsetX", OffsetX);
                    ErrorMessage = string.Format("Set OffsetX to {0}, result {1}", OffsetX, nRet.ToString("X"));
                    if (MyCamera.MV_OK != nRet)
                    {
                        return nRet;
                    }
                }
                nRet = camera.VPCamera.MV_CC_GetIntValueEx_NET("OffsetY", ref stlIntValue);
                if (MyCamera.MV_OK == nRet && stlIntValue.nCurValue != OffsetY)
                {
                    StopGrabInner();
                    nRet = camera.VPCamera.MV_CC_SetIntValueEx_NET("OffsetY", OffsetY);
                    ErrorMessage = string.Format("Set OffsetY to {0}, result {1}", OffsetY, nRet.ToString("X"));
                    if (MyCamera.MV_OK != nRet)
                    {
                        return nRet;
                    }
                }


                // Custom nodes are compared only when a list has entries, and one changed node
                // makes Prepare write every node of both lists.
                if (CameraCustomProperties.Count > 0 || FrameGrabberCustomProperties.Count > 0)
                {
                    if (IsCustomPropertiesChanged())
                    {
                        nRet = Prepare();
                        if (MyCamera.MV_OK != nRet)
                        {
                            ErrorMessage = RunError;
                            return nRet;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure while writing, such as stored text that does not parse, fails the run.
                ErrorMessage = ex.Message;
                return MyCamera.MV_E_UNKNOW;
            }
            finally
            {
                StartGrabInner();
            }
            return MyCamera.MV_OK;
        }

        #endregion Properties
    }
}

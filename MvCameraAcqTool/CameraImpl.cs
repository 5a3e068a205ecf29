/*
 * Wraps one MvCamCtrl device, chosen by its device-info struct, behind ICamera, and pairs it with
 * a frame grabber interface when the device sits on a GenTL transport. Open builds the SDK handle
 * and opens the device. It then applies a few settings, creates a ParametersImpl over the handle
 * and, for GenTL devices, a FrameGrabberImpl; a failure anywhere on that path tears down both
 * handles. StartGrabbing and StopGrabbing need a successful Open first, and use the IsGrabbing
 * flag so repeated calls return MV_OK without reaching the SDK. Close, Dispose and the finalizer
 * all end in the same teardown.
 */
using System;
using Cognex.VisionPro;
using MvCamCtrl.NET;

namespace MvCameraAcqTool
{
    class CameraImpl : IDisposable, ICamera
    {
        /// <summary>
        /// The public setter lets outside code change the flag directly; StartGrabbing and
        /// StopGrabbing read it to decide whether to call the SDK at all.
        /// </summary>
        public Boolean IsGrabbing
        {
            get { return _IsGrabbing; }
            set { _IsGrabbing = value; }
        }
        /// <summary>
        /// Null until Open gets past opening the device.
        /// </summary>
        public IParameters Parameters
        {
            get
            {
                return _Parameters;
            }
        }

        public MyCamera VPCamera
        {
            get
            {
                return _VPCamera;
            }
        }

        /// <summary>
        /// Non-null only for the GenTL transport types handled in Open, once their interface
        /// opened; Close and a failed Open set it back to null.
        /// </summary>
        public IFrameGrabber FrameGrabber
        {
            get
            {
                return _Framegrabber;
            }
        }

        /// <summary>
        /// Only stores the device info; no SDK call happens until Open.
        /// </summary>
        internal CameraImpl(MyCamera.MV_CC_DEVICE_INFO deviceInfo)
        {
            _mvccDeviceInfo = deviceInfo;
        }

        /// <summary>
        /// Returns the first failing SDK code, or MV_OK. A second call reuses an existing MyCamera
        /// object but still creates and opens the device handle anew.
        /// </summary>
        public int Open()
        {
            int nRet = MyCamera.MV_OK;
            // ch:为防止重复打开设备 | en:Prevent repeated opening of equipment
            if (null == _VPCamera)
            { 
                _VPCamera = new MyCamera();
            }

            // ch:打开设备 | en:Open device
            nRet = _VPCamera.MV_CC_CreateDevice_NET(ref _mvccDeviceInfo);

            if (MyCamera.MV_OK == nRet)
            {
                nRet = _VPCamera.MV_CC_OpenDevice_NET();

                // The settings applied below never feed into nRet, so a device that rejects them
                // still counts as opened.
                if (MyCamera.MV_OK == nRet)
                {
                    // ch:单帧采集模式 | en:Single frame acquisition mode
                    _VPCamera.MV_CC_SetEnumValue_NET("AcquisitionMode", (uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_SINGLE);

                    // normal
                    if (_mvccDeviceInfo.nTLayerType == MyCamera.MV_GIGE_DEVICE || _mvccDeviceInfo.nTLayerType == MyCamera.MV_GENTL_GIGE_DEVICE)
                    {
                        // ch:探测网络包大小(网络) | en:Detection network optimal packet size(It only works for the GigE camera)
                        int nPacketSize = _VPCamera.MV_CC_GetOptimalPacketSize_NET();
                        // Only a positive size is written; otherwise the device keeps its current
                        // packet size.
                        if (nPacketSize > 0)
                        {
                            _VPCamera.MV_CC_SetIntValueEx_NET("GevSCPSPacketSize", nPacketSize);
                        }
                    }

                    //Param parameters enable
                    _Parameters = new ParametersImpl(_VPCamera);

                    // frame grabber generated
                    if (MyCamera.MV_GENTL_GIGE_DEVICE == _mvccDeviceInfo.nTLayerType ||
                        MyCamera.MV_GENTL_CAMERALINK_DEVICE == _mvccDeviceInfo.nTLayerType ||
                        MyCamera.MV_GENTL_CXP_DEVICE == _mvccDeviceInfo.nTLayerType ||
                        MyCamera.MV_GENTL_XOF_DEVICE == _mvccDeviceInfo.nTLayerType)
                    {
                        String interfaceId = null;
                        // GenTL GigE devices get the interface ID from the open device handle;
                        // CameraLink, CXP and XoF devices get it from the enumeration bytes in the
                        // device info, read as an XOF info struct.
                        if (MyCamera.MV_GENTL_GIGE_DEVICE == _mvccDeviceInfo.nTLayerType)
                        {
                            nRet = VPCamera.MV_CC_GetInterfaceID_NET(out interfaceId);
                        }
                        else
                        {
                            MyCamera.MV_XOF_DEVICE_INFO xof =
                            (MyCamera.MV_XOF_DEVICE_INFO)MyCamera.ByteToStruct(_mvccDeviceInfo.SpecialInfo.stCXPInfo, typeof(MyCamera.MV_XOF_DEVICE_INFO));
                            interfaceId = xof.chInterfaceID;
                        }

                        // In the non-GigE branch nRet is still MV_OK from opening the device, so
                        // this check only gates on the GigE ID lookup.
                        if (MyCamera.MV_OK == nRet)
                        {
                            // A grabber left from an earlier successful Open is reused with its
                            // old interface ID and opened again.
                            if (_Framegrabber == null)
                            {
                                _Framegrabber = new FrameGrabberImpl(interfaceId);
                            }

                            nRet = _Framegrabber.Open();
                        }
                    }
                }
            }

            // Any failure, including one from the frame grabber, destroys the device handle and
            // closes the grabber, so the object can be opened again from scratch.
            if (MyCamera.MV_OK != nRet)
            {
                if (_VPCamera != null)
                {
                    _VPCamera.MV_CC_DestroyDevice_NET();
                    _VPCamera = null;
                }

                if (_Framegrabber != null)
                {
                    _Framegrabber.Close();
                    _Framegrabber = null;
                }
            }

            return nRet;
        }

        /// <summary>
        /// Always returns MV_OK; the results of destroying the device and closing the grabber are
        /// not checked. A second call finds both handles null and only clears the flag.
        /// </summary>
        public int Close()
        {
            int nRet = MyCamera.MV_OK;

            if (_VPCamera != null)
            {
                // ch:关闭设备 | en:Close device
                _VPCamera.MV_CC_DestroyDevice_NET();
                _VPCamera = null;
            }
            // Cleared here so that a StartGrabbing after reopening calls the SDK instead of
            // returning early.
            _IsGrabbing = false;

            // frame grabber close
            if (_Framegrabber != null)
            {
                _Framegrabber.Close();
                _Framegrabber = null;
            }


            return nRet;
        }

        /// <summary>
        /// Returns MV_E_CALLORDER before a successful Open, and MV_OK without an SDK call when
        /// already grabbing; the flag is set only after the SDK start succeeds.
        /// </summary>
        public int StartGrabbing()
        {
            int nRet = MyCamera.MV_OK;
            if (_VPCamera == null)
            {
                return MyCamera.MV_E_CALLORDER;
            }


            if (IsGrabbing)
            {
                return MyCamera.MV_OK;
            }

            // ch:开始采集 | en:Start image grabbing
            nRet = _VPCamera.MV_CC_StartGrabbingEx_NET(0);
            if (MyCamera.MV_OK != nRet)
            {
                return nRet;
            }

            // Sets the GenICam TLParamsLocked node to 1 once grabbing has started; its result is
            // ignored, so a device without that node still counts as grabbing.
            _VPCamera.MV_CC_SetIntValueEx_NET("TLParamsLocked", 1);

            IsGrabbing = true;
            return nRet;
        }

        /// <summary>
        /// Mirrors StartGrabbing: MV_E_CALLORDER without a device, MV_OK at once when not grabbing,
        /// and the flag stays true if the SDK stop fails.
        /// </summary>
        public int StopGrabbing()
        {
            int nRet = MyCamera.MV_OK;
            if (_VPCamera == null)
            {
                return MyCamera.MV_E_CALLORDER;
            }
            if (!IsGrabbing)
            {
                return MyCamera.MV_OK;
            }

            // ch:结束采集 | en:Stop image grabbing
            nRet = _VPCamera.MV_CC_StopGrabbing_NET();
            if (MyCamera.MV_OK != nRet)
            {
                return nRet;
            }

            IsGrabbing = false;
            return nRet;
        }

        /// <summary>
        /// Returns the struct given to the constructor; CameraManager compares it by serial number
        /// to find this camera's entry.
        /// </summary>
        public MyCamera.MV_CC_DEVICE_INFO GetDeviceInfo()
        {
            return _mvccDeviceInfo;
        }
        /// <summary>
        /// Runs Close from the finalizer, so a camera that is never closed still has its device
        /// destroyed when it is collected.
        /// </summary>
        ~CameraImpl()
        {
            Dispose();
        }
        public void Dispose()
        {

            Close();
        }
        
        private MyCamera _VPCamera = null;                   // ch:设备 | en:Device
        /// <summary>
        /// Overwritten by the constructor, then passed by ref to the SDK when the device handle is
        /// created.
        /// </summary>
        private MyCamera.MV_CC_DEVICE_INFO _mvccDeviceInfo = new MyCamera.MV_CC_DEVICE_INFO();
        private Boolean _IsGrabbing = false;                 // ch:标志设备是否正在取图 | en:Mark the equipment is grabbing
        private ParametersImpl _Parameters = null;
        private FrameGrabberImpl _Framegrabber = null;           // frame grabber

    }
}

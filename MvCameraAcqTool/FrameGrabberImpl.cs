/*
 * Opens an SDK interface, named by its interface ID string, and exposes its parameters through a
 * ParametersImpl once it is open. CameraImpl builds it for GenTL devices, calls Open after its own
 * device is open, and calls Close on teardown.
 */
using System;
using Cognex.VisionPro;
using MvCamCtrl.NET;

namespace MvCameraAcqTool
{
    class FrameGrabberImpl : IFrameGrabber
    {

        private String InterfaceID;                  // ch:InterfaceID | en:InterfaceID
        private MyCamera _VPInterface = null;        // ch:设备 | en:Device
        private ParametersImpl _Parameters = null;

        public FrameGrabberImpl(String interfaceID)
        {
            InterfaceID = interfaceID;

        }

        /// <summary>
        /// Reuses the MyCamera object across calls; Parameters stays null unless both the create
        /// and the open step return MV_OK.
        /// </summary>
        public int Open()
        {
            if (null == _VPInterface)
            {
                _VPInterface = new MyCamera();
            }
            int nRet = _VPInterface.MV_CC_CreateInterfaceByID_NET(InterfaceID);
            if (MyCamera.MV_OK != nRet)
            {
                return nRet;
            }

            nRet = _VPInterface.MV_CC_OpenInterface_NET(null);
            if (MyCamera.MV_OK != nRet)
            {
                return nRet;
            }

            _Parameters = new ParametersImpl(_VPInterface);

            return nRet;
        }

        /// <summary>
        /// Returns MV_E_CALLORDER if Open never ran; Parameters is cleared only when destroying the
        /// interface succeeds.
        /// </summary>
        public int Close()
        {
            if (_VPInterface == null)
            {
                return MyCamera.MV_E_CALLORDER;
            }

            int nRet = _VPInterface.MV_CC_DestroyInterface_NET();
            if (MyCamera.MV_OK != nRet)
            {
                return nRet;
            }

            _Parameters = null;

            return nRet;
        }

        public IParameters Parameters
        { 
            get
            {
                return _Parameters;
            }
        }
    }
}

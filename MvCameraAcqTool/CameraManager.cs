/*
 * Keeps one process-wide registry of opened cameras, keyed by serial number, so several callers
 * share one CameraImpl per device. EnumCamera refreshes the stored device list that the
 * serial-number overload of OpenCamera searches, so it must run first. OpenCamera creates and
 * opens a device only when no entry matches, then starts grabbing and counts the caller.
 * CloseCamera lowers that count, and at zero it closes the device and drops it. Both methods work
 * on the list under one lock.
 */
using Cognex.VisionPro;
using MvCamCtrl.NET;
using System;
using System.Collections.Generic;

namespace MvCameraAcqTool
{
    class CameraManager
    {

        /// <summary>
        /// Returns the single static instance built at type initialization; the constructor is
        /// private, so every caller shares the same list.
        /// </summary>
        public static CameraManager CreateInstance()
        {
            return s_CameraManager;
        }

        /// <summary>
        /// Bitwise OR of the transport-layer flags passed to enumeration, so one call finds GigE,
        /// USB and the four GenTL kinds.
        /// </summary>
        const int EnumTLType = MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE | MyCamera.MV_GENTL_GIGE_DEVICE | MyCamera.MV_GENTL_CAMERALINK_DEVICE | MyCamera.MV_GENTL_CXP_DEVICE | MyCamera.MV_GENTL_XOF_DEVICE;
        private object cameraListLock = new object();
        private static CameraManager s_CameraManager = new CameraManager();
        private List<CameraInfo> cameraInfos = new List<CameraInfo>();
        /// <summary>
        /// Filled by EnumCamera; the serial-number OpenCamera searches only this last enumerated
        /// list.
        /// </summary>
        private MyCamera.MV_CC_DEVICE_INFO_LIST mvccDeviceInfoList = new MyCamera.MV_CC_DEVICE_INFO_LIST();

        private class CameraInfo
        {
            public CameraImpl cameraModule;   // 相机实例
            /// <summary>
            /// OpenCount is a uint, and CloseCamera checks it is above zero before decrementing, so
            /// it cannot wrap to 4294967295.
            /// </summary>
            public uint OpenCount;                 // 当前相机被多少个QCamera打开状态，当计数大于0时，不执行真正的关闭设备操作

            public CameraInfo(MyCamera.MV_CC_DEVICE_INFO deviceInfo)
            {
                cameraModule = new CameraImpl(deviceInfo);
                OpenCount = 0;
            }
        }

        private CameraManager()
        {

        }

        /// <summary>
        /// Disposes every registered camera, which destroys each device through CameraImpl.Close
        /// whatever its open count.
        /// </summary>
        ~CameraManager()
        {

            foreach (var item in cameraInfos)
            {
                item.cameraModule.Dispose();

            }
            cameraInfos.Clear();
        }

        /// <summary>
        /// The results are sorted by serial number; the list is copied out to the caller and also
        /// kept for the serial-number lookup.
        /// </summary>
        public int EnumCamera(ref MyCamera.MV_CC_DEVICE_INFO_LIST mvccDeviceList)
        {
            int nRet = MyCamera.MV_CC_EnumDevicesEx2_NET(EnumTLType, ref mvccDeviceInfoList, null, MyCamera.MV_SORT_METHOD.SortMethod_SerialNumber);

            mvccDeviceList = mvccDeviceInfoList;

            return nRet;
        }

        /// <summary>
        /// Example: two callers open the same serial. The first finds no entry, opens the device,
        /// starts grabbing and leaves OpenCount at 1. The second finds the entry, its StartGrabbing
        /// returns MV_OK at once, and OpenCount becomes 2. Both get the same CameraImpl.
        /// </summary>
        public int OpenCamera(MyCamera.MV_CC_DEVICE_INFO mvccDeviceInfo, out ICamera camera)
        {
            camera = null;

            int nRet = MyCamera.MV_OK;
            CameraInfo cameraInfo = null;

            // 加锁避免多次插入Camera对象
            lock (cameraListLock)
            {
                // 获取Camera对象
                cameraInfo = GetOpenedCameraInfo(mvccDeviceInfo);
                // 对象不存在，创建相机
                if (null == cameraInfo)
                {
                    // A new device joins the list only if Open succeeds; on failure nothing is
                    // added and Open has already run its own cleanup.
                    cameraInfo = new CameraInfo(mvccDeviceInfo);

                    nRet = cameraInfo.cameraModule.Open();

                    if (MyCamera.MV_OK == nRet)
                    {
                        cameraInfos.Add(cameraInfo);
                    }
                    else
                    {
                        return nRet;
                    }
                }



                // Runs inside the lock, like the count below. For a device already grabbing it
                // returns MV_OK at once.
                nRet = cameraInfo.cameraModule.StartGrabbing();
                if (MyCamera.MV_OK != nRet)
                {
                    // A device that no caller holds yet is closed again and leaves the list.
                    if (0 == cameraInfo.OpenCount && MyCamera.MV_OK == cameraInfo.cameraModule.Close())
                    {
                        cameraInfos.Remove(cameraInfo);
                    }
                    return nRet;
                }

                // 赋值
                camera = cameraInfo.cameraModule;

                // 增加打开计数
                cameraInfo.OpenCount++;
            }

            return nRet;
        }

        /// <summary>
        /// Searches only the list from the last EnumCamera. Before any enumeration nDeviceNum is 0,
        /// so every serial returns MV_E_PARAMETER, as a null serial does.
        /// </summary>
        public int OpenCamera(string serialNum, out ICamera camera)
        {

            camera = null;

            if (null == serialNum)
            {
                return MyCamera.MV_E_PARAMETER;
            }

            MyCamera.MV_CC_DEVICE_INFO mvccDeviceInfo = new MyCamera.MV_CC_DEVICE_INFO();
            bool findFlag = false;
            // 找到对应的Camera
            for (int i = 0; i < mvccDeviceInfoList.nDeviceNum; i++)
            {
                // Each entry is a native pointer in the SDK list, copied into a managed struct
                // before its serial is read.
                mvccDeviceInfo = (MyCamera.MV_CC_DEVICE_INFO)System.Runtime.InteropServices.Marshal.PtrToStructure(mvccDeviceInfoList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));

                if (serialNum == CameraManager.GetSerialNumber(mvccDeviceInfo))
                {
                    findFlag = true;
                    break;
                }
            }

            if (!findFlag)
            {
                return MyCamera.MV_E_PARAMETER;
            }

            // The loop breaks on the match, so mvccDeviceInfo still holds the matching device
            // here.
            return OpenCamera(mvccDeviceInfo, out camera);

        }


        /// <summary>
        /// Finds the entry by the serial in the camera's device info, so any ICamera reporting that
        /// serial affects the shared entry; a camera with no entry gets MV_E_PARAMETER.
        /// </summary>
        public int CloseCamera(ICamera camera)
        {
            if (null == camera)
            {
                return MyCamera.MV_E_PARAMETER;
            }
            int nRet = MyCamera.MV_OK;
            MyCamera.MV_CC_DEVICE_INFO mvccDeviceInfo = camera.GetDeviceInfo();

            // 加锁避免列表被修改
            lock (cameraListLock)
            {
                //相机管理对象
                CameraInfo cameraInfo = GetOpenedCameraInfo(mvccDeviceInfo);

                if (null == cameraInfo)
                {
                    return MyCamera.MV_E_PARAMETER;
                }

                // 减少打开计数
                if (cameraInfo.OpenCount > 0)
                {
                    cameraInfo.OpenCount--;
                }

                // CameraImpl.Close returns MV_OK on every path, so the entry is removed whenever
                // the count reaches zero; later calls with the same camera then return
                // MV_E_PARAMETER.
                if (cameraInfo.OpenCount == 0)
                {
                    //关闭设备
                    nRet = cameraInfo.cameraModule.Close();
                    if (MyCamera.MV_OK == nRet)
                    {

                        cameraInfos.Remove(cameraInfo);
                    }
                }
            }

            return nRet;
        }

        /// <summary>
        /// Linear search by serial number that returns null when no entry matches; both callers
        /// hold cameraListLock.
        /// </summary>
        private CameraInfo GetOpenedCameraInfo(MyCamera.MV_CC_DEVICE_INFO mvccDeviceInfo)
        {
            foreach (CameraInfo info in cameraInfos)
            {
                // 判断对应的设备信息
                if (IsSameDevice(info.cameraModule.GetDeviceInfo(), mvccDeviceInfo))
                {
                    return info;
                }
            }

            return null;
        }

        private bool IsSameDevice(MyCamera.MV_CC_DEVICE_INFO deviceInfo1, MyCamera.MV_CC_DEVICE_INFO deviceInfo2)
        {
            return CameraManager.GetSerialNumber(deviceInfo1) == CameraManager.GetSerialNumber(deviceInfo2);

        }

        /// <summary>
        /// Reads the serial from the transport-specific bytes in SpecialInfo: the GigE layout for
        /// both GigE types, the USB3 layout for USB, and the XOF layout for CameraLink, CXP and
        /// XoF. Any other layer type returns an empty string.
        /// </summary>
        public static String GetSerialNumber(MyCamera.MV_CC_DEVICE_INFO deviceInfo)
        {
            string number = "";

            switch (deviceInfo.nTLayerType)
            {
                case MyCamera.MV_GIGE_DEVICE:
                case MyCamera.MV_GENTL_GIGE_DEVICE:
                    {
                        MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(deviceInfo.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                        number = gigeInfo.chSerialNumber;
                        break;
                    }
                case MyCamera.MV_USB_DEVICE:
                    {
                        MyCamera.MV_USB3_DEVICE_INFO usbInfo = (MyCamera.MV_USB3_DEVICE_INFO)MyCamera.ByteToStruct(deviceInfo.SpecialInfo.stUsb3VInfo, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                        number = usbInfo.chSerialNumber;
                        break;
                    }
                case MyCamera.MV_GENTL_CAMERALINK_DEVICE:
                case MyCamera.MV_GENTL_CXP_DEVICE:
                case MyCamera.MV_GENTL_XOF_DEVICE:
                    {
                        MyCamera.MV_XOF_DEVICE_INFO xofInfo = (MyCamera.MV_XOF_DEVICE_INFO)MyCamera.ByteToStruct(deviceInfo.SpecialInfo.stXoFInfo, typeof(MyCamera.MV_XOF_DEVICE_INFO));
                        number = xofInfo.chSerialNumber;
                        break;
                    }
            }

            return number;
        }
    }
}

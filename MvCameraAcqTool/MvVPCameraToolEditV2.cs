/*
 * Edit control for a VisionPro acquisition tool driven by a camera library. It lists attached
 * cameras, opens and closes one, and moves exposure, gain, ROI, timeout, output format and trigger
 * settings between the form controls and the Subject tool. Enumeration fills m_stDeviceList and
 * the device combo box, and opening a device uses the combo's index to pick the matching entry
 * from that list. Once a device is open, InitBasicSettings and EnableControl read the Subject back
 * into the controls, and the control handlers write user edits to the Subject. Grabbing starts and
 * stops through the Subject. A live preview runs Subject.Run on a background task; the shared
 * bIsContinue flag ends that task, and the stop, close and preview handlers await it before they
 * continue.
 */
using Cognex.VisionPro;
using MvCamCtrl.NET;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MvCameraAcqTool
{
    /// <summary>
    /// The toolbox attribute lets the control appear in the designer toolbox. The VisionPro
    /// tool-edit base class supplies the tab control, toolbar buttons, tooltips and status bar that
    /// this class uses without declaring them.
    /// </summary>
    [ToolboxItem(true)]
    public class MvVPCameraToolEditV2 : CogToolEditControlBaseV2
    {
        /// <summary>
        /// Builds the designer controls, hides the tbbElectric toolbar button and fills the
        /// output-format list. It then disables every device-dependent control. No Subject exists
        /// yet, and EnableControl(false) reads none beyond a null check.
        /// </summary>
        public MvVPCameraToolEditV2()
            : base(false)
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            tbbElectric.Visible = false;
            comboBoxOutputFormat.Items.AddRange(new List<string>
                {
                    "CogImage8Grey",
                    "CogImage24PlanarColor",
                    "Automatic"
                }.ToArray());
            // Selecting index 2 raises comboBoxOutputFormat_SelectedIndexChanged, which returns at
            // once because Subject is still null, so this line only sets the shown default of
            // automatic.
            comboBoxOutputFormat.SelectedIndex = 2;
            EnableControl(false);
        }
        #region member
        /// <summary>
        /// Typed view that hides the base Subject. The getter yields null when no subject is set or
        /// when it is not an MvCameraAcqTool, which is why nearly every handler tests Subject for
        /// null. The attributes keep it out of the property grid and out of designer serialization.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new MvCameraAcqTool Subject
        {
            get
            {
                return GetSubject() as MvCameraAcqTool;
            }
            set
            {
                SetSubject(value);
            }
        }
        /// <summary>
        /// Run flag for the live-preview loop. The preview checkbox handler sets it, Acquisition
        /// reads it on each pass from a thread-pool thread, and preview-off, close and Dispose
        /// clear it to end the loop.
        /// </summary>
        private bool bIsContinue = false;
        /// <summary>
        /// Result of the last enumeration. bnOpen_Click reads pDeviceInfo at the device combo's
        /// selected index, so the list and the combo entries must come from the same DeviceListAcq
        /// call.
        /// </summary>
        private MyCamera.MV_CC_DEVICE_INFO_LIST m_stDeviceList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
        /// <summary>
        /// Extra tab pages that show node parameters. They stay null until a device is open, and
        /// they are removed and disposed both when rebuilt and when the device closes.
        /// </summary>
        private ParamsTabPage tabPageCameraParams = null;
        private ParamsTabPage tabPageFrameGrabberParams = null;
        /// <summary>
        /// Task that runs Acquisition while live preview is on. The stop, close and preview-off
        /// handlers await it, so no Subject.Run call is still running when grabbing stops or the
        /// device closes.
        /// </summary>
        private Task task = null;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox chkCopyTwice;
        private System.Windows.Forms.RadioButton radioButtonTriggerOff;
        private System.Windows.Forms.RadioButton radioButtonTriggerOn;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbExposure;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton radioButtonExposureManul;
        private System.Windows.Forms.RadioButton radioButtonExposureAuto;
        private System.Windows.Forms.Button bnOpen;
        private System.Windows.Forms.Button bnEnum;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbDeviceList;
        private System.Windows.Forms.TextBox textBoxGain;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnTiggerSoftware;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cbTriggerSource;
        private System.Windows.Forms.ComboBox cbTriggerActivation;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button bnClose;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cbTriggerSelector;
        private System.Windows.Forms.TextBox tbOffsetY;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox tbOffsetX;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox tbHeight;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox tbWidth;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label labelTimeout;
        private System.Windows.Forms.TextBox textBoxTimeout;
        private System.Windows.Forms.Label labelOutputFormat;
        private System.Windows.Forms.ComboBox comboBoxOutputFormat;
        private System.Windows.Forms.CheckBox checkBoxLivePreview;
        #endregion

        #region CogToolEditControlBaseV2 members
        /// <summary>
        /// These indexes must follow the item order added in the constructor: 0 is Grey, 1 is
        /// PlanarRGB8, 2 is Unknown. Any other format leaves the current selection unchanged.
        /// </summary>
        private void UpdateOutputFormatFromSubject()
        {
            // Setting SelectedIndex here raises comboBoxOutputFormat_SelectedIndexChanged when the
            // index actually changes, which writes the same format back to the Subject.
            switch (Subject.OutputPixelFormat)
            {
                case CogImagePixelFormatConstants.PlanarRGB8:
                    comboBoxOutputFormat.SelectedIndex = 1;
                    break;
                case CogImagePixelFormatConstants.Grey:
                    comboBoxOutputFormat.SelectedIndex = 0;
                    break;
                case CogImagePixelFormatConstants.Unknown:
                    comboBoxOutputFormat.SelectedIndex = 2;
                    break;
            }
        }
        /// <summary>
        /// Order matters here. SetupSettingsTab may still see no Subject and then leaves the
        /// checkbox disabled. DeviceListAcq creates a Subject when none is set and fills the device
        /// list. InitBasicSettings then reads that Subject, and builds trigger lists and parameter
        /// tabs only if the tool already has an open device.
        /// </summary>
        protected override void InitializeFromSubject()  		// called once, when the tool is first set as the Subject of this CogToolEditControlBaseV2 instance!!!
        {
            // call base class version of this function so that the subject & display controls get initialized
            base.InitializeFromSubject();

            // do any initialization necessary when this control in subjects in the tool
            this.SetupSettingsTab();
            DeviceListAcq();
            InitBasicSettings();
        }
        protected override void SubjectValuesChanged(object sender, CogChangedEventArgs e)  // when something in the subject value changes
        {
            // While the tool reports that it is grabbing, the start handler runs again. That
            // handler calls StartGrabbing and refreshes the controls through EnableControl.
            base.SubjectValuesChanged(sender, e);

            // respond to Changes that may publicly occur in the Subject (and therefore in this tool edit control)
            if (this.Subject != null && Subject.IsGrabbing)
            {
                btnStart_Click(sender, e);
            }

            // The flag test is a bitwise AND: a change whose StateFlags include the SfCopyTwice
            // bit gives a non-zero result and re-reads the copy-twice checkbox, while changes to
            // other properties leave it alone.
            if ((e.StateFlags & MvCameraAcqTool.SfCopyTwice) != 0)
            {
                this.SetupSettingsTab();
            }
        }
        /// <summary>
        /// Runs when the tool starts or stops. For an open device EnableControl(true) runs first,
        /// and then the copy-twice checkbox is overridden. This last assignment wins over the one
        /// inside EnableControl, so the box is enabled only when a Subject exists and is not in
        /// use.
        /// </summary>
        protected override void SubjectInUseChanged() 		// called when the tool is run or state (value set).  Use this to enable/disable the edit control
        {
            base.SubjectInUseChanged();
            bool bEnabled = false;

            if ((null != Subject) && !SubjectInUse)
            {
                bEnabled = true;
            }
            if (Subject != null && Subject.bIsOpened)
            {
                this.EnableControl(true);
            }
            this.chkCopyTwice.Enabled = bEnabled;

        }
        #endregion

        #region settings tab
        /// <summary>
        /// Mirrors Subject.CopyTwice into the checkbox; with no Subject it shows unchecked and
        /// disabled. Setting Checked raises chkCopyTwice_CheckedChanged, which writes the same
        /// value back unless the tool is in use.
        /// </summary>
        private void SetupSettingsTab() 		// this function makes sure the controls on the settings tab are setup to present the values in the Subject
        {
            this.AssertSafe();

            // initialize the Copy Input Twice checkbox
            bool bChecked = false;

            if (this.Subject != null)
            {
                if (this.Subject.CopyTwice) bChecked = true;
            }

            this.chkCopyTwice.Checked = bChecked;

            // if the tool edit control is not shared, the analysis checkboxes should be enabled
            bool bEnabled = false;

            if (this.Subject != null)
            {
                bEnabled = true;
            }

            this.chkCopyTwice.Enabled = bEnabled;
        }
        private void chkCopyTwice_CheckedChanged(object sender, System.EventArgs e) 	// when the copy twice checkbox changes, update the tool
        {
            if (this.Subject == null) return;
            // Edits are dropped while the tool is in use, so a running tool keeps its copy
            // setting. The checkbox keeps the clicked state until SetupSettingsTab runs again.
            if (this.SubjectInUse)
            {
                return;
            }
            this.Subject.CopyTwice = chkCopyTwice.Checked;
        }

        #endregion

        #region device list

        /// <summary>
        /// Builds the text for one message box. A non-zero code is appended in hexadecimal, and a
        /// description follows when it matches one of the listed library error constants. For
        /// example, code 255 gives "Device open fail!: Error =FF" plus any matching description.
        /// Code 0 leaves the number out; the input-error calls here pass 0.
        /// </summary>
        private void ShowErrorMsg(string csMessage, int nErrorNum)
        {
            string errorMsg;
            if (nErrorNum == 0)
            {
                errorMsg = csMessage;
            }
            else
            {
                errorMsg = csMessage + ": Error =" + String.Format("{0:X}", nErrorNum);
            }

            switch (nErrorNum)
            {
                case MyCamera.MV_E_HANDLE: errorMsg += " Error or invalid handle "; break;
                case MyCamera.MV_E_SUPPORT: errorMsg += " Not supported function "; break;
                case MyCamera.MV_E_BUFOVER: errorMsg += " Cache is full "; break;
                case MyCamera.MV_E_CALLORDER: errorMsg += " Function calling order error "; break;
                case MyCamera.MV_E_PARAMETER: errorMsg += " Incorrect parameter "; break;
                case MyCamera.MV_E_RESOURCE: errorMsg += " Applying resource failed "; break;
                case MyCamera.MV_E_NODATA: errorMsg += " No data "; break;
                case MyCamera.MV_E_PRECONDITION: errorMsg += " Precondition error, or running environment changed "; break;
                case MyCamera.MV_E_VERSION: errorMsg += " Version mismatches "; break;
                case MyCamera.MV_E_NOENOUGH_BUF: errorMsg += " Insufficient memory "; break;
                case MyCamera.MV_E_UNKNOW: errorMsg += " Unknown error "; break;
                case MyCamera.MV_E_GC_GENERIC: errorMsg += " General error "; break;
                case MyCamera.MV_E_GC_ACCESS: errorMsg += " Node accessing condition error "; break;
                case MyCamera.MV_E_ACCESS_DENIED: errorMsg += " No permission "; break;
                case MyCamera.MV_E_BUSY: errorMsg += " Device is busy, or network disconnected "; break;
                case MyCamera.MV_E_NETER: errorMsg += " Network error "; break;
            }

            MessageBox.Show(errorMsg, "PROMPT");
        }

        /// <summary>
        /// Enumerates devices again through the Subject and rebuilds the combo list. When no
        /// Subject is set, a default MvCameraAcqTool is created so enumeration has a tool to call.
        /// A failed enumeration returns silently and leaves the list empty.
        /// </summary>
        private void DeviceListAcq()
        {
            // 判断相机是否存在创建新相机
            if (Subject == null)
            {
                Subject = new MvCameraAcqTool();
            }
            // ch:创建设备列表 | en:Create Device List
            System.GC.Collect();
            cbDeviceList.Items.Clear();
            // Zeroed before each call so the count starts fresh for this enumeration rather than
            // carrying the previous one.
            m_stDeviceList.nDeviceNum = 0;
            int nRet = Subject.EnumDeivce(ref m_stDeviceList);
            if (MyCamera.MV_OK != nRet)
            {
                return;
            }

            // ch:在窗体列表中显示设备名 | en:Display device name in the form list
            for (int i = 0; i < m_stDeviceList.nDeviceNum; i++)
            {
                // Each pDeviceInfo entry is an unmanaged pointer that is marshalled into a managed
                // device-info struct. The transport-layer type then picks which byte block in
                // SpecialInfo is decoded into the matching info struct.
                MyCamera.MV_CC_DEVICE_INFO device =
                    (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_stDeviceList.pDeviceInfo[i],
                    typeof(MyCamera.MV_CC_DEVICE_INFO));
                // Each label starts with a transport prefix (GEV, U3V, CML, CXP or XOF). It shows
                // the user-defined name when that name is not empty, or else the manufacturer and
                // model, followed by the serial number in brackets. For example, name Line1 with
                // serial S1 shows as "GEV: Line1 (S1)". Devices of any other transport type add no
                // entry.
                if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE || device.nTLayerType == MyCamera.MV_GENTL_GIGE_DEVICE)
                {
                    MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                    if (gigeInfo.chUserDefinedName != "")
                    {
                        cbDeviceList.Items.Add("GEV: " + gigeInfo.chUserDefinedName + " (" + gigeInfo.chSerialNumber + ")");
                    }
                    else
                    {
                        cbDeviceList.Items.Add("GEV: " + gigeInfo.chManufacturerName + " " + gigeInfo.chModelName + " (" + gigeInfo.chSerialNumber + ")");
                    }
                }
                else if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                {
                    MyCamera.MV_USB3_DEVICE_INFO usbInfo = (MyCamera.MV_USB3_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stUsb3VInfo, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                    if (usbInfo.chUserDefinedName != "")
                    {
                        cbDeviceList.Items.Add("U3V: " + usbInfo.chUserDefinedName + " (" + usbInfo.chSerialNumber + ")");
                    }
                    else
                    {
                        cbDeviceList.Items.Add("U3V: " + usbInfo.chManufacturerName + " " + usbInfo.chModelName + " (" + usbInfo.chSerialNumber + ")");
                    }
                }
                else if (device.nTLayerType == MyCamera.MV_GENTL_CAMERALINK_DEVICE)
                {
                    MyCamera.MV_CML_DEVICE_INFO cmlInfo = (MyCamera.MV_CML_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stCMLInfo, typeof(MyCamera.MV_CML_DEVICE_INFO));
                    if (cmlInfo.chUserDefinedName != "")
                    {
                        cbDeviceList.Items.Add("CML: " + cmlInfo.chUserDefinedName + " (" + cmlInfo.chSerialNumber + ")");
                    }
                    else
                    {
                        cbDeviceList.Items.Add("CML: " + cmlInfo.chManufacturerInfo + " " + cmlInfo.chModelName + " (" + cmlInfo.chSerialNumber + ")");
                    }
                }
                else if (device.nTLayerType == MyCamera.MV_GENTL_CXP_DEVICE)
                {
                    MyCamera.MV_CXP_DEVICE_INFO cxpInfo = (MyCamera.MV_CXP_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stCXPInfo, typeof(MyCamera.MV_CXP_DEVICE_INFO));
                    if (cxpInfo.chUserDefinedName != "")
                    {
                        cbDeviceList.Items.Add("CXP: " + cxpInfo.chUserDefinedName + " (" + cxpInfo.chSerialNumber + ")");
                    }
                    else
                    {
                        cbDeviceList.Items.Add("CXP: " + cxpInfo.chManufacturerInfo + " " + cxpInfo.chModelName + " (" + cxpInfo.chSerialNumber + ")");
                    }
                }
                else if (device.nTLayerType == MyCamera.MV_GENTL_XOF_DEVICE)
                {
                    MyCamera.MV_XOF_DEVICE_INFO xofInfo = (MyCamera.MV_XOF_DEVICE_INFO)MyCamera.ByteToStruct(device.SpecialInfo.stXoFInfo, typeof(MyCamera.MV_XOF_DEVICE_INFO));
                    if (xofInfo.chUserDefinedName != "")
                    {
                        cbDeviceList.Items.Add("XOF: " + xofInfo.chUserDefinedName + " (" + xofInfo.chSerialNumber + ")");
                    }
                    else
                    {
                        cbDeviceList.Items.Add("XOF: " + xofInfo.chManufacturerInfo + " " + xofInfo.chModelName + " (" + xofInfo.chSerialNumber + ")");
                    }
                }
            }

            // For an open device, the entry whose text contains the tool's serial number is
            // selected. The loop does not stop at the first hit, so the last matching entry wins.
            // Otherwise the first device is preselected when any were found.
            if (Subject.bIsOpened)
            {
                var SnStr = Subject.CameraSn;
                for (int i = 0; i < cbDeviceList.Items.Count; i++)
                {
                    if (cbDeviceList.Items[i].ToString().Contains(SnStr))
                    {
                        cbDeviceList.SelectedIndex = i;
                    }
                }
            }
            else
            {
                // 选择第一项
                if (m_stDeviceList.nDeviceNum != 0)
                {
                    cbDeviceList.SelectedIndex = 0;
                }
            }
            

        }

        /// <summary>
        /// Runs a new enumeration. EnableControl enables this button and the combo only while no
        /// device is open.
        /// </summary>
        private void bnEnum_Click(object sender, EventArgs e)
        {
            DeviceListAcq();
        }

        /// <summary>
        /// Rebuilds the parameter tabs for the open device. Any existing page is removed and
        /// disposed first, so repeated calls do not stack tabs. The camera page starts from
        /// Subject.Parameters and switches to the saved CameraCustomProperties when that list is
        /// not empty. The frame-grabber page is built only when the Subject has a FrameGrabber.
        /// </summary>
        private void InitCameraParametersTabPage()
        {
            if (Subject == null) return;
            // ch:移除参数页面 | en:Remove param page
            if (tabPageCameraParams != null)
            {
                this.tabControl.TabPages.Remove(tabPageCameraParams);
                tabPageCameraParams.Dispose();
                tabPageCameraParams = null;
            }

            tabPageCameraParams = new ParamsTabPage("相机参数", Subject.Parameters);
            if (Subject.CameraCustomProperties.Count != 0)
            {
                tabPageCameraParams.NodeInfos = Subject.CameraCustomProperties;
            }
            tabControl.TabPages.Add(tabPageCameraParams);
            // Node edits on the page reach the Subject through the NodesChanged handlers below, so
            // the tool's stored property lists follow the page.
            tabPageCameraParams.NodesChanged += TabPageCameraParams_NodesChanged;


            // ch:移除参数页面 | en:Remove param page
            if (tabPageFrameGrabberParams != null)
            {
                this.tabControl.TabPages.Remove(tabPageFrameGrabberParams);
                tabPageFrameGrabberParams.Dispose();
                tabPageFrameGrabberParams = null;
            }
            if (Subject.FrameGrabber != null)
            {
                tabPageFrameGrabberParams = new ParamsTabPage("采集卡参数", Subject.FrameGrabber.Parameters);
                if (Subject.FrameGrabberCustomProperties.Count != 0)
                {
                    tabPageFrameGrabberParams.NodeInfos = Subject.FrameGrabberCustomProperties;
                }
                tabControl.TabPages.Add(tabPageFrameGrabberParams);
                tabPageFrameGrabberParams.NodesChanged += TabPageFrameGrabberParams_NodesChanged;
            }
        }

        /// <summary>
        /// Replaces the Subject's frame-grabber property list with the page's current node list. It
        /// does nothing when there is no Subject or no frame grabber; the camera handler below does
        /// the same for the camera list.
        /// </summary>
        private void TabPageFrameGrabberParams_NodesChanged()
        {
            if (Subject != null)
            {
                if (Subject.FrameGrabber != null)
                {
                    Subject.FrameGrabberCustomProperties = tabPageFrameGrabberParams.NodeInfos;
                }  
            }  
        }

        private void TabPageCameraParams_NodesChanged()
        {
            if (Subject != null)
            {
                Subject.CameraCustomProperties = tabPageCameraParams.NodeInfos;
            }
        }

        /// <summary>
        /// Copies the Subject's settings into the controls. The exposure radio buttons are set
        /// directly, and their handlers listen to MouseClick, so this does not write back. The gain
        /// box shows preamp gain or analog gain depending on IsPreamGain. Trigger lists and
        /// parameter tabs are filled only for an opened device, and EnableControl finishes using
        /// that same open state.
        /// </summary>
        private void InitBasicSettings()
        {
            if (Subject == null) return;
            UpdateOutputFormatFromSubject();
            radioButtonExposureAuto.Checked = Subject.AutoExposure;
            radioButtonExposureManul.Checked = !Subject.AutoExposure;
            tbExposure.Text = Subject.ExposureTime.ToString();
            tbExposure.Enabled = radioButtonExposureManul.Checked;
            if (Subject.IsPreamGain())
            {
                textBoxGain.Text = Subject.PreampGain.ToString();
            }
            else
            {
                textBoxGain.Text = Subject.AnalogGain.ToString();
            }
            MvCameraAcqTool.EnumInfo enumValue;
            if (Subject.bIsOpened)
            {
                // TriggerSelector（触发源设置）
                cbTriggerSelector.Items.Clear();
                enumValue = Subject.TriggerSelector;
                // nCurValue is used as an index into each supported-value list, so the list order
                // and that index must agree. The selector is set first; its handler refills the
                // source and activation lists, which the next two blocks then clear and fill
                // again.
                cbTriggerSelector.Items.AddRange(enumValue.SupportValueList.ToArray());
                if (cbTriggerSelector.Items.Count > 0)
                {
                    cbTriggerSelector.SelectedIndex = enumValue.nCurValue;
                }

                // TriggerSource
                cbTriggerSource.Items.Clear();
                enumValue = Subject.TriggerSource;
                cbTriggerSource.Items.AddRange(enumValue.SupportValueList.ToArray());
                if (cbTriggerSource.Items.Count > enumValue.nCurValue)
                {
                    cbTriggerSource.SelectedIndex = enumValue.nCurValue;
                }

                // TriggerActivation
                cbTriggerActivation.Items.Clear();
                enumValue = Subject.TriggerActivation;
                cbTriggerActivation.Items.AddRange(enumValue.SupportValueList.ToArray());
                if (cbTriggerActivation.Items.Count > enumValue.nCurValue)
                {
                    cbTriggerActivation.SelectedIndex = enumValue.nCurValue;
                }


                // Init Camera Paramters TabPage
                InitCameraParametersTabPage();

            }

            EnableControl(Subject.bIsOpened);
        }

        /// <summary>
        /// Opens the device at the combo's selected index in m_stDeviceList. It does nothing when
        /// there are no devices, no selection or no Subject. On failure the library code is shown
        /// and the controls stay as they were. On success InitBasicSettings loads the device
        /// values, trigger lists and parameter tabs.
        /// </summary>
        private void bnOpen_Click(object sender, EventArgs e)
        {
            if (m_stDeviceList.nDeviceNum == 0 || cbDeviceList.SelectedIndex == -1)
            {
                return;
            }
            if (Subject == null)
            {
                return;
            }
            MyCamera.MV_CC_DEVICE_INFO device =
                (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_stDeviceList.pDeviceInfo[cbDeviceList.SelectedIndex],
                typeof(MyCamera.MV_CC_DEVICE_INFO));

            int nRet = Subject.OpenDevice(device);
            if (MyCamera.MV_OK != nRet)
            {
                ShowErrorMsg("Device open fail!", nRet);
                return;
            }
            InitBasicSettings();
            EnableControl(true);

        }

        private async void bnClose_Click(object sender, EventArgs e)
        {
            if (Subject == null)
            {
                return;
            }
            // 退出时关闭相机资源
            // A running preview loop is ended and awaited first. The stop handler then finds it
            // finished and stops grabbing at once, before the device closes.
            bIsContinue = false;
            if (task != null)
            {
                await task;
            }
            btnStop_Click(sender, e);
            Subject.CloseDevice();

            // After the device closes, both parameter tabs are removed and disposed, and
            // EnableControl(false) returns the form to the device-selection state.
            if (tabPageCameraParams != null)
            {
                this.tabControl.TabPages.Remove(tabPageCameraParams);
                tabPageCameraParams.Dispose();
                tabPageCameraParams = null;
            }
            if (tabPageFrameGrabberParams != null)
            {
                this.tabControl.TabPages.Remove(tabPageFrameGrabberParams);
                tabPageFrameGrabberParams.Dispose();
                tabPageFrameGrabberParams = null;
            }
            EnableControl(false);
        }

        /// <summary>
        /// Applied only on Enter, in two checks. The text must parse as a double first. Preamp gain
        /// then also needs an unsigned integer, so "2.5" passes the first check but is rejected,
        /// while "3" sets PreampGain to 3. Analog gain accepts any double text, such as "2.5".
        /// </summary>
        private void textBoxGain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                double value = 0.0f;
                if (double.TryParse(textBoxGain.Text, out value))
                {
                    if (Subject.IsPreamGain())
                    {
                        uint nPreampGain = 0;
                        // PreampGain takes whole, non-negative numbers only.
                        if (uint.TryParse(textBoxGain.Text, out nPreampGain))
                        {
                            Subject.PreampGain = nPreampGain;
                        }
                        else
                        {
                            ShowErrorMsg("Input error", 0);
                        }
                    }
                    else
                    {
                        Subject.AnalogGain = Convert.ToDouble(textBoxGain.Text);
                    }
                }
                else
                {
                    ShowErrorMsg("Input error", 0);
                }
            }

        }

        /// <summary>
        /// A radio button raises CheckedChanged both when it is checked and when it is unchecked.
        /// The Checked test means only the newly selected button writes TriggerMode. EnableControl
        /// then enables or disables the source and activation combos to match.
        /// </summary>
        private void bnTriggerModeOn_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonTriggerOn.Checked && Subject != null)
            {
                Subject.TriggerMode = true;
                EnableControl(true);
            }
        }

        private void bnTriggerModeOff_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonTriggerOff.Checked && Subject != null)
            {
                Subject.TriggerMode = false;
                EnableControl(true);
            }

        }

        /// <summary>
        /// Each click writes 1 to the Subject's TriggerSoftware. EnableControl enables this button
        /// only in trigger mode, when the selected source text is "Software".
        /// </summary>
        private void TiggerSoftware_Click(object sender, EventArgs e)
        {
            if (Subject != null)
            {
                Subject.TriggerSoftware = 1;
            }

        }

        /// <summary>
        /// Writes the chosen source back by finding its text in the supported list and storing that
        /// position as nCurValue; text not found writes nothing. The activation list is then
        /// cleared and refilled from the Subject, and EnableControl reselects the current
        /// activation and updates the software-trigger button. Nothing happens while trigger mode
        /// is off.
        /// </summary>
        private void cbTriggerSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (radioButtonTriggerOn.Checked && Subject != null)
            {
                MvCameraAcqTool.EnumInfo enumInfo = Subject.TriggerSource;
                for (int i = 0; i < enumInfo.SupportValueList.Count; ++i)
                {
                    if (enumInfo.SupportValueList[i] == cbTriggerSource.Text)
                    {
                        enumInfo.nCurValue = i;
                        Subject.TriggerSource = enumInfo;
                        break;
                    }
                }
                cbTriggerActivation.Items.Clear();
                cbTriggerActivation.ResetText();
                enumInfo = Subject.TriggerActivation;
                cbTriggerActivation.Items.AddRange(enumInfo.SupportValueList.ToArray());
                EnableControl(true);
            }
        }

        private void tbrButtons_ButtonClick_1(object sender, ToolBarButtonClickEventArgs e)
        {

        }


        /// <summary>
        /// Central state refresh, called after almost every action. bIsOpen switches between device
        /// selection and device settings. The Subject's grabbing state further limits Start, Stop,
        /// live preview and the ROI boxes. With bIsOpen true a non-null Subject is required,
        /// because its values are read unguarded. Setting the trigger radio buttons and combo
        /// indexes can raise their handlers, which call back into this method.
        /// </summary>
        private void EnableControl(bool bIsOpen)
        {
            // 先设置group的属性，再设置具体的控件，否则会刷新group的enable属性
            bool bIsGrabbing = false;
            if (Subject != null)
            {
                bIsGrabbing = Subject.IsGrabbing;
            }
            this.cbDeviceList.Enabled = !bIsOpen;
            this.bnEnum.Enabled = !bIsOpen;
            this.chkCopyTwice.Enabled = bIsOpen;
            groupBox1.Enabled = bIsOpen;
            groupBox3.Enabled = bIsOpen;

            this.btnStart.Enabled = bIsOpen && (!bIsGrabbing);
            this.btnStop.Enabled = bIsOpen && bIsGrabbing;
            this.bnOpen.Enabled = !bIsOpen;
            this.bnClose.Enabled = bIsOpen;

            this.checkBoxLivePreview.Enabled = bIsOpen && bIsGrabbing;
            this.tbHeight.Enabled = bIsOpen && (!bIsGrabbing);
            this.tbWidth.Enabled = bIsOpen && (!bIsGrabbing);
            this.tbOffsetX.Enabled = bIsOpen && (!bIsGrabbing);
            this.tbOffsetY.Enabled = bIsOpen && (!bIsGrabbing);

            if (bIsOpen)
            {
                // Writing textBoxTimeout.Text raises its TextChanged handler, which writes the
                // same value back to Subject.Timeout whenever the text differs.
                tbWidth.Text = Subject.ImageWidth.ToString();
                tbHeight.Text = Subject.ImageHeight.ToString();
                tbOffsetX.Text = Subject.OffsetX.ToString();
                tbOffsetY.Text = Subject.OffsetY.ToString();
                textBoxTimeout.Text = Subject.Timeout.ToString();
            }

            if (bIsOpen)
            {
                // Set TriggerSelector 
                MvCameraAcqTool.EnumInfo enumInfo = Subject.TriggerSelector;
                // Each combo index is set only when it is in range and differs from the current
                // one. This way no SelectedIndexChanged handler runs when nothing changed, and
                // those handlers do not rebuild lists or call this method again without need.
                if (cbTriggerSelector.Items != null && cbTriggerSelector.Items.Count > enumInfo.nCurValue)
                {
                    if (cbTriggerSelector.SelectedIndex != enumInfo.nCurValue)
                    {
                        cbTriggerSelector.SelectedIndex = enumInfo.nCurValue;
                    }
                }

                // Set Trigger Mode status
                radioButtonTriggerOn.Checked = Subject.TriggerMode;
                radioButtonTriggerOff.Checked = !Subject.TriggerMode;

                // Enable or disable Trigger SourceComboBox and TriggerActivationComboBox
                this.cbTriggerSource.Enabled = Subject.TriggerMode;
                this.cbTriggerActivation.Enabled = Subject.TriggerMode;

                // The software trigger is allowed only when trigger mode is on and the selected
                // source item's text is exactly "Software". Any other source, or trigger mode off,
                // disables the button.
                if (this.cbTriggerSource.Enabled)
                {
                    // Set Trigger Source status
                    enumInfo = Subject.TriggerSource;
                    if (cbTriggerSource.Items != null && cbTriggerSource.Items.Count > enumInfo.nCurValue)
                    {
                        if (cbTriggerSource.SelectedIndex != enumInfo.nCurValue)
                        {
                            cbTriggerSource.SelectedIndex = enumInfo.nCurValue;
                        }
                    }


                    // Enble or disable software trigger button
                    if (cbTriggerSource.SelectedItem != null && cbTriggerSource.SelectedItem.ToString() == "Software")
                    {
                        this.btnTiggerSoftware.Enabled = true;
                    }
                    else
                    {
                        this.btnTiggerSoftware.Enabled = false;
                    }

                    // Set Trigger Activation status
                    enumInfo = Subject.TriggerActivation;
                    if (cbTriggerActivation.Items != null && cbTriggerActivation.Items.Count > enumInfo.nCurValue)
                    {
                        if (cbTriggerActivation.SelectedIndex != enumInfo.nCurValue)
                        {
                            cbTriggerActivation.SelectedIndex = enumInfo.nCurValue;
                        }
                    }
                }
                else
                {
                    // Disable software trigger button
                    this.btnTiggerSoftware.Enabled = false;
                }
            }
            else
            {
                bnOpen.Enabled = true;
                bnClose.Enabled = false;
            }
        }

        /// <summary>
        /// Enter applies the text as ExposureTime when it parses as a double. Parsing uses the
        /// current culture, so the decimal separator follows system settings.
        /// </summary>
        private void tbExposure_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                double value = 0.0f;
                if (double.TryParse(tbExposure.Text, out value))
                {
                    Subject.ExposureTime = value;
                }
                else
                {
                    ShowErrorMsg("Input error", 0);
                }
            }
        }

        /// <summary>
        /// After the selector is written, the source and activation lists are cleared, their text
        /// reset and both refilled from the Subject, so they show values read after the change.
        /// EnableControl then selects their current entries. Unlike the source handler, this runs
        /// whatever the trigger mode.
        /// </summary>
        private void cbTriggerSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Subject != null)
            {
                MvCameraAcqTool.EnumInfo enumInfo = Subject.TriggerSelector;
                for (int i = 0; i < enumInfo.SupportValueList.Count; ++i)
                {
                    if (enumInfo.SupportValueList[i] == cbTriggerSelector.Text)
                    {
                        enumInfo.nCurValue = i;
                        Subject.TriggerSelector = enumInfo;
                        break;
                    }
                }

                cbTriggerSource.Items.Clear();
                cbTriggerSource.ResetText();
                enumInfo = Subject.TriggerSource;
                cbTriggerSource.Items.AddRange(enumInfo.SupportValueList.ToArray());

                cbTriggerActivation.Items.Clear();
                cbTriggerActivation.ResetText();
                enumInfo = Subject.TriggerActivation;
                cbTriggerActivation.Items.AddRange(enumInfo.SupportValueList.ToArray());

                EnableControl(true);
            }
        }

        /// <summary>
        /// Stores the chosen activation's list position as nCurValue. No dependent list is rebuilt.
        /// </summary>
        private void cbTriggerActivation_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Subject != null)
            {
                MvCameraAcqTool.EnumInfo enumInfo = Subject.TriggerActivation;
                for (int i = 0; i < enumInfo.SupportValueList.Count; ++i)
                {
                    if (enumInfo.SupportValueList[i] == cbTriggerActivation.Text)
                    {
                        enumInfo.nCurValue = i;
                        Subject.TriggerActivation = enumInfo;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Width, height and both offsets are applied on Enter as whole numbers only. Text such as
        /// "12.5" or an empty box brings up the input-error dialog. These boxes are editable only
        /// while a device is open and neither grabbing nor live preview is running.
        /// </summary>
        private void tbWidth_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                int value = 0;
                if (int.TryParse(tbWidth.Text, out value))
                {
                    Subject.ImageWidth = value;
                }
                else
                {
                    ShowErrorMsg("Input error", 0);
                }
            }
        }

        private void tbHeight_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                int value = 0;
                if (int.TryParse(tbHeight.Text, out value))
                {
                    Subject.ImageHeight = value;
                }
                else
                {
                    ShowErrorMsg("Input error", 0);
                }
            }
        }

        private void tbOffsetX_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                int value = 0;
                if (int.TryParse(tbOffsetX.Text, out value))
                {
                    Subject.OffsetX = value;
                }
                else
                {
                    ShowErrorMsg("Input error", 0);
                }
            }
        }

        private void tbOffsetY_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                int value = 0;
                if (int.TryParse(tbOffsetY.Text, out value))
                {
                    Subject.OffsetY = value;
                }
                else
                {
                    ShowErrorMsg("Input error", 0);
                }
            }
        }

        /// <summary>
        /// Every change of the text, including the one EnableControl makes, is parsed and written
        /// to Subject.Timeout at once. Text that int.Parse rejects, such as an empty box while
        /// retyping or "1.5", shows the input-error dialog and leaves the Subject unchanged.
        /// </summary>
        private void textBoxTimeout_TextChanged(object sender, EventArgs e)
        {
            if (Subject != null)
            {
                try
                {
                    Subject.Timeout = int.Parse(textBoxTimeout.Text);
                }
                catch (Exception)
                {
                    ShowErrorMsg("Input error", 0);
                }
            }
        }

        /// <summary>
        /// Maps the list text to the Subject's pixel format: Grey, PlanarRGB8, or Unknown for
        /// automatic. Matching uses Contains on the fixed item texts added in the constructor, so
        /// renaming an item needs the same change in both places.
        /// </summary>
        private void comboBoxOutputFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Subject == null) return;
            if (comboBoxOutputFormat.Text.Contains("CogImage8Grey"))
            {
                Subject.OutputPixelFormat = CogImagePixelFormatConstants.Grey;
            }
            else if (comboBoxOutputFormat.Text.Contains("CogImage24PlanarColor"))
            {
                Subject.OutputPixelFormat = CogImagePixelFormatConstants.PlanarRGB8;
            }
            else if (comboBoxOutputFormat.Text.Contains("Automatic"))
            {
                Subject.OutputPixelFormat = CogImagePixelFormatConstants.Unknown;
            }
            else
            {
                ShowErrorMsg("Unsupport format", MyCamera.MV_E_SUPPORT);
            }
        }

        /// <summary>
        /// Uses MouseClick rather than CheckedChanged, so only user clicks write AutoExposure and
        /// InitBasicSettings can set the buttons without writing back. Choosing auto locks the
        /// exposure box; the manual handler below unlocks it.
        /// </summary>
        private void radioButtonExposureAuto_MouseClick(object sender, MouseEventArgs e)
        {
            if (radioButtonExposureAuto.Checked && Subject != null)
            {
                Subject.AutoExposure = true;
                tbExposure.Enabled = false;
            }
        }

        private void radioButtonExposureManul_MouseClick(object sender, MouseEventArgs e)
        {
            if (radioButtonExposureManul.Checked && Subject != null)
            {
                Subject.AutoExposure = false;
                tbExposure.Enabled = true;
            }
        }
        /// <summary>
        /// Turning preview on sets the run flag and starts Acquisition as a task. Turning it off
        /// clears the flag, awaits the task so the last Subject.Run finishes, drops the task and
        /// clears the Subject's image buffer. EnableControl enables this checkbox only while
        /// grabbing.
        /// </summary>
        private async void checkBoxLivePreview_CheckedChanged(object sender, EventArgs e)
        {
            if (this.Subject == null) return;
            bool bLivePreview = this.checkBoxLivePreview.Checked;
            if (bLivePreview)
            {
                bIsContinue = true;
                // StartNew with default options uses the default scheduler, so Acquisition runs on
                // a thread-pool thread rather than the UI thread.
                task = Task.Factory.StartNew(Acquisition);
            }
            else
            {
                bIsContinue = false;
                if (task != null)
                {
                    // Awaiting keeps the UI responsive while the loop finishes its current run;
                    // the code after it resumes on the UI thread.
                    await task;
                    task = null;
                }

                if (Subject != null)
                {
                    Subject.ClearImageBuffer();
                }

            }
            // live preview mode or trigger mode, ROI setting is not allowed; nor while grabbing
            bool bIsGrabbing = Subject != null && Subject.IsGrabbing;
            this.tbHeight.Enabled = !bLivePreview && !bIsGrabbing;
            this.tbWidth.Enabled = !bLivePreview && !bIsGrabbing;
            this.tbOffsetX.Enabled = !bLivePreview && !bIsGrabbing;
            this.tbOffsetY.Enabled = !bLivePreview && !bIsGrabbing;
        }

        /// <summary>
        /// Calls Subject.Run back to back with no delay while the flag stays set. The flag is
        /// checked only between runs, so clearing it ends the loop once the current run returns.
        /// </summary>
        private void Acquisition()
        {
            while (bIsContinue)
            {
                Subject.Run();
            }

        }

        /// <summary>
        /// Starts grabbing on the Subject. On failure it shows the library code and leaves the
        /// controls unchanged. On success EnableControl enables Stop and live preview and locks the
        /// ROI boxes.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            if (Subject == null) return;
            // 开启抓取线程
            int nRet = Subject.StartGrabbing();
            if (MyCamera.MV_OK != nRet)
            {
                ShowErrorMsg("StartGrabbing failed", nRet);
                return;
            }
            EnableControl(true);
        }

        /// <summary>
        /// Unchecking live preview raises that checkbox's handler, which clears the run flag. This
        /// handler then awaits the preview task itself before StopGrabbing, so no Run call overlaps
        /// the stop. A failed stop shows the library code and skips the control refresh.
        /// </summary>
        private async void btnStop_Click(object sender, EventArgs e)
        {
            if (Subject == null) return;
            this.checkBoxLivePreview.Checked = false;
            if (task != null)
            {
                await task;
                task = null;
            }

            // 关闭连续采集线程
            int nRet = Subject.StopGrabbing();
            if (MyCamera.MV_OK != nRet)
            {
                ShowErrorMsg("StopGrabbing failed", nRet);
                return;
            }

            EnableControl(true);
        }

        /// <summary>
        /// Clears the preview flag first, so a running Acquisition loop stops after its current
        /// run. Designer components are released only when disposing is true, and the base control
        /// is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing) // override the Dispose function in Control
        {
            bIsContinue = false;
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region CogToolEditControlBaseV2 Generated Code

        /// <summary>
        /// Designer-generated setup. It creates the controls, applies localized layout and tooltips
        /// from the resource file, places them on the settings tab and its two group boxes, and
        /// attaches every event handler above; layout stays suspended until the end. groupBox1
        /// holds exposure, gain, ROI, timeout and output format, and groupBox3 holds the trigger
        /// controls, so EnableControl can switch each set as a whole.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MvVPCameraToolEditV2));
            this.chkCopyTwice = new System.Windows.Forms.CheckBox();
            this.radioButtonTriggerOff = new System.Windows.Forms.RadioButton();
            this.radioButtonTriggerOn = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBoxTimeout = new System.Windows.Forms.TextBox();
            this.comboBoxOutputFormat = new System.Windows.Forms.ComboBox();
            this.labelOutputFormat = new System.Windows.Forms.Label();
            this.labelTimeout = new System.Windows.Forms.Label();
            this.tbOffsetY = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.tbOffsetX = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.tbHeight = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.tbWidth = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.textBoxGain = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbExposure = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.radioButtonExposureManul = new System.Windows.Forms.RadioButton();
            this.radioButtonExposureAuto = new System.Windows.Forms.RadioButton();
            this.bnOpen = new System.Windows.Forms.Button();
            this.bnEnum = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cbDeviceList = new System.Windows.Forms.ComboBox();
            this.btnTiggerSoftware = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cbTriggerSelector = new System.Windows.Forms.ComboBox();
            this.cbTriggerActivation = new System.Windows.Forms.ComboBox();
            this.cbTriggerSource = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.bnClose = new System.Windows.Forms.Button();
            this.checkBoxLivePreview = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.sbpIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpStatusCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpStatusMessage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpProcessingTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpTotalTime)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tpgSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).BeginInit();
            this.mainSplitContainer.Panel1.SuspendLayout();
            this.mainSplitContainer.Panel2.SuspendLayout();
            this.mainSplitContainer.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // sbrStatus
            // 
            resources.ApplyResources(this.sbrStatus, "sbrStatus");
            this.mToolTips.SetToolTip(this.sbrStatus, resources.GetString("sbrStatus.ToolTip"));
            // 
            // tbrButtons
            // 
            resources.ApplyResources(this.tbrButtons, "tbrButtons");
            this.mToolTips.SetToolTip(this.tbrButtons, resources.GetString("tbrButtons.ToolTip"));
            this.tbrButtons.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbrButtons_ButtonClick_1);
            // 
            // sbpIcon
            // 
            resources.ApplyResources(this.sbpIcon, "sbpIcon");
            // 
            // sbpStatusCode
            // 
            resources.ApplyResources(this.sbpStatusCode, "sbpStatusCode");
            // 
            // sbpStatusMessage
            // 
            resources.ApplyResources(this.sbpStatusMessage, "sbpStatusMessage");
            // 
            // imlButtons
            // 
            this.imlButtons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlButtons.ImageStream")));
            this.imlButtons.Images.SetKeyName(0, "LoadHS.bmp");
            this.imlButtons.Images.SetKeyName(1, "SaveHS.bmp");
            this.imlButtons.Images.SetKeyName(2, "Reset.bmp");
            this.imlButtons.Images.SetKeyName(3, "Help.bmp");
            this.imlButtons.Images.SetKeyName(4, "ToolTip.bmp");
            this.imlButtons.Images.SetKeyName(5, "QuickBuild.bmp");
            this.imlButtons.Images.SetKeyName(6, "FloatResults.bmp");
            this.imlButtons.Images.SetKeyName(7, "FloatDisplay.bmp");
            this.imlButtons.Images.SetKeyName(8, "LocalDisplay.bmp");
            this.imlButtons.Images.SetKeyName(9, "Electric.ico");
            this.imlButtons.Images.SetKeyName(10, "Run.ico");
            // 
            // tbbRun
            // 
            resources.ApplyResources(this.tbbRun, "tbbRun");
            // 
            // tbbElectric
            // 
            resources.ApplyResources(this.tbbElectric, "tbbElectric");
            // 
            // tbbLocalDisplay
            // 
            resources.ApplyResources(this.tbbLocalDisplay, "tbbLocalDisplay");
            // 
            // tbbFloatingDisplay
            // 
            resources.ApplyResources(this.tbbFloatingDisplay, "tbbFloatingDisplay");
            // 
            // tbbSep1
            // 
            resources.ApplyResources(this.tbbSep1, "tbbSep1");
            // 
            // tbbOpen
            // 
            resources.ApplyResources(this.tbbOpen, "tbbOpen");
            // 
            // tbbSave
            // 
            resources.ApplyResources(this.tbbSave, "tbbSave");
            // 
            // tbbSaveAs
            // 
            resources.ApplyResources(this.tbbSaveAs, "tbbSaveAs");
            // 
            // tbbReset
            // 
            resources.ApplyResources(this.tbbReset, "tbbReset");
            // 
            // tbbSep2
            // 
            resources.ApplyResources(this.tbbSep2, "tbbSep2");
            // 
            // tbbFloatingResults
            // 
            resources.ApplyResources(this.tbbFloatingResults, "tbbFloatingResults");
            // 
            // tbbSep3
            // 
            resources.ApplyResources(this.tbbSep3, "tbbSep3");
            // 
            // tbbToolTips
            // 
            resources.ApplyResources(this.tbbToolTips, "tbbToolTips");
            // 
            // tbbHelp
            // 
            resources.ApplyResources(this.tbbHelp, "tbbHelp");
            // 
            // sbpProcessingTime
            // 
            resources.ApplyResources(this.sbpProcessingTime, "sbpProcessingTime");
            // 
            // sbpTotalTime
            // 
            resources.ApplyResources(this.sbpTotalTime, "sbpTotalTime");
            // 
            // mCogRecordsDisplay
            // 
            resources.ApplyResources(this.mCogRecordsDisplay, "mCogRecordsDisplay");
            this.mToolTips.SetToolTip(this.mCogRecordsDisplay, resources.GetString("mCogRecordsDisplay.ToolTip"));
            // 
            // tabControl
            // 
            resources.ApplyResources(this.tabControl, "tabControl");
            this.mToolTips.SetToolTip(this.tabControl, resources.GetString("tabControl.ToolTip"));
            // 
            // tpgSettings
            // 
            resources.ApplyResources(this.tpgSettings, "tpgSettings");
            this.tpgSettings.Controls.Add(this.btnStop);
            this.tpgSettings.Controls.Add(this.btnStart);
            this.tpgSettings.Controls.Add(this.groupBox3);
            this.tpgSettings.Controls.Add(this.groupBox1);
            this.tpgSettings.Controls.Add(this.bnClose);
            this.tpgSettings.Controls.Add(this.bnOpen);
            this.tpgSettings.Controls.Add(this.bnEnum);
            this.tpgSettings.Controls.Add(this.label1);
            this.tpgSettings.Controls.Add(this.cbDeviceList);
            this.tpgSettings.Controls.Add(this.checkBoxLivePreview);
            this.tpgSettings.Controls.Add(this.chkCopyTwice);
            this.mToolTips.SetToolTip(this.tpgSettings, resources.GetString("tpgSettings.ToolTip"));
            // 
            // lblControlState
            // 
            resources.ApplyResources(this.lblControlState, "lblControlState");
            this.mToolTips.SetToolTip(this.lblControlState, resources.GetString("lblControlState.ToolTip"));
            // 
            // mainSplitContainer
            // 
            resources.ApplyResources(this.mainSplitContainer, "mainSplitContainer");
            // 
            // 
            // 
            resources.ApplyResources(this.mainSplitContainer.Panel1, "mainSplitContainer.Panel1");
            this.mToolTips.SetToolTip(this.mainSplitContainer.Panel1, resources.GetString("mainSplitContainer.Panel1.ToolTip"));
            // 
            // 
            // 
            resources.ApplyResources(this.mainSplitContainer.Panel2, "mainSplitContainer.Panel2");
            this.mToolTips.SetToolTip(this.mainSplitContainer.Panel2, resources.GetString("mainSplitContainer.Panel2.ToolTip"));
            this.mToolTips.SetToolTip(this.mainSplitContainer, resources.GetString("mainSplitContainer.ToolTip"));
            // 
            // chkCopyTwice
            // 
            resources.ApplyResources(this.chkCopyTwice, "chkCopyTwice");
            this.chkCopyTwice.Name = "chkCopyTwice";
            this.mToolTips.SetToolTip(this.chkCopyTwice, resources.GetString("chkCopyTwice.ToolTip"));
            this.chkCopyTwice.UseVisualStyleBackColor = true;
            this.chkCopyTwice.CheckedChanged += new System.EventHandler(this.chkCopyTwice_CheckedChanged);
            // 
            // radioButtonTriggerOff
            // 
            resources.ApplyResources(this.radioButtonTriggerOff, "radioButtonTriggerOff");
            this.radioButtonTriggerOff.Name = "radioButtonTriggerOff";
            this.radioButtonTriggerOff.TabStop = true;
            this.mToolTips.SetToolTip(this.radioButtonTriggerOff, resources.GetString("radioButtonTriggerOff.ToolTip"));
            this.radioButtonTriggerOff.UseVisualStyleBackColor = true;
            this.radioButtonTriggerOff.CheckedChanged += new System.EventHandler(this.bnTriggerModeOff_CheckedChanged);
            // 
            // radioButtonTriggerOn
            // 
            resources.ApplyResources(this.radioButtonTriggerOn, "radioButtonTriggerOn");
            this.radioButtonTriggerOn.Name = "radioButtonTriggerOn";
            this.radioButtonTriggerOn.TabStop = true;
            this.mToolTips.SetToolTip(this.radioButtonTriggerOn, resources.GetString("radioButtonTriggerOn.ToolTip"));
            this.radioButtonTriggerOn.UseVisualStyleBackColor = true;
            this.radioButtonTriggerOn.CheckedChanged += new System.EventHandler(this.bnTriggerModeOn_CheckedChanged);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.textBoxTimeout);
            this.groupBox1.Controls.Add(this.comboBoxOutputFormat);
            this.groupBox1.Controls.Add(this.labelOutputFormat);
            this.groupBox1.Controls.Add(this.labelTimeout);
            this.groupBox1.Controls.Add(this.tbOffsetY);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.tbOffsetX);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.tbHeight);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.tbWidth);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.textBoxGain);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.tbExposure);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.radioButtonExposureManul);
            this.groupBox1.Controls.Add(this.radioButtonExposureAuto);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            this.mToolTips.SetToolTip(this.groupBox1, resources.GetString("groupBox1.ToolTip"));
            // 
            // textBoxTimeout
            // 
            resources.ApplyResources(this.textBoxTimeout, "textBoxTimeout");
            this.textBoxTimeout.Name = "textBoxTimeout";
            this.mToolTips.SetToolTip(this.textBoxTimeout, resources.GetString("textBoxTimeout.ToolTip"));
            this.textBoxTimeout.TextChanged += new System.EventHandler(this.textBoxTimeout_TextChanged);
            // 
            // comboBoxOutputFormat
            // 
            resources.ApplyResources(this.comboBoxOutputFormat, "comboBoxOutputFormat");
            this.comboBoxOutputFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOutputFormat.FormattingEnabled = true;
            this.comboBoxOutputFormat.Name = "comboBoxOutputFormat";
            this.mToolTips.SetToolTip(this.comboBoxOutputFormat, resources.GetString("comboBoxOutputFormat.ToolTip"));
            this.comboBoxOutputFormat.SelectedIndexChanged += new System.EventHandler(this.comboBoxOutputFormat_SelectedIndexChanged);
            // 
            // labelOutputFormat
            // 
            resources.ApplyResources(this.labelOutputFormat, "labelOutputFormat");
            this.labelOutputFormat.Name = "labelOutputFormat";
            this.mToolTips.SetToolTip(this.labelOutputFormat, resources.GetString("labelOutputFormat.ToolTip"));
            // 
            // labelTimeout
            // 
            resources.ApplyResources(this.labelTimeout, "labelTimeout");
            this.labelTimeout.Name = "labelTimeout";
            this.mToolTips.SetToolTip(this.labelTimeout, resources.GetString("labelTimeout.ToolTip"));
            // 
            // tbOffsetY
            // 
            resources.ApplyResources(this.tbOffsetY, "tbOffsetY");
            this.tbOffsetY.Name = "tbOffsetY";
            this.mToolTips.SetToolTip(this.tbOffsetY, resources.GetString("tbOffsetY.ToolTip"));
            this.tbOffsetY.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbOffsetY_KeyDown);
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            this.mToolTips.SetToolTip(this.label14, resources.GetString("label14.ToolTip"));
            // 
            // tbOffsetX
            // 
            resources.ApplyResources(this.tbOffsetX, "tbOffsetX");
            this.tbOffsetX.Name = "tbOffsetX";
            this.mToolTips.SetToolTip(this.tbOffsetX, resources.GetString("tbOffsetX.ToolTip"));
            this.tbOffsetX.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbOffsetX_KeyDown);
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            this.mToolTips.SetToolTip(this.label15, resources.GetString("label15.ToolTip"));
            // 
            // tbHeight
            // 
            resources.ApplyResources(this.tbHeight, "tbHeight");
            this.tbHeight.Name = "tbHeight";
            this.mToolTips.SetToolTip(this.tbHeight, resources.GetString("tbHeight.ToolTip"));
            this.tbHeight.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbHeight_KeyDown);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            this.mToolTips.SetToolTip(this.label13, resources.GetString("label13.ToolTip"));
            // 
            // tbWidth
            // 
            resources.ApplyResources(this.tbWidth, "tbWidth");
            this.tbWidth.Name = "tbWidth";
            this.mToolTips.SetToolTip(this.tbWidth, resources.GetString("tbWidth.ToolTip"));
            this.tbWidth.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbWidth_KeyDown);
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            this.mToolTips.SetToolTip(this.label12, resources.GetString("label12.ToolTip"));
            // 
            // textBoxGain
            // 
            resources.ApplyResources(this.textBoxGain, "textBoxGain");
            this.textBoxGain.Name = "textBoxGain";
            this.mToolTips.SetToolTip(this.textBoxGain, resources.GetString("textBoxGain.ToolTip"));
            this.textBoxGain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxGain_KeyDown);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.mToolTips.SetToolTip(this.label5, resources.GetString("label5.ToolTip"));
            // 
            // tbExposure
            // 
            resources.ApplyResources(this.tbExposure, "tbExposure");
            this.tbExposure.Name = "tbExposure";
            this.mToolTips.SetToolTip(this.tbExposure, resources.GetString("tbExposure.ToolTip"));
            this.tbExposure.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbExposure_KeyDown);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.mToolTips.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.mToolTips.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
            // 
            // radioButtonExposureManul
            // 
            resources.ApplyResources(this.radioButtonExposureManul, "radioButtonExposureManul");
            this.radioButtonExposureManul.Name = "radioButtonExposureManul";
            this.radioButtonExposureManul.TabStop = true;
            this.mToolTips.SetToolTip(this.radioButtonExposureManul, resources.GetString("radioButtonExposureManul.ToolTip"));
            this.radioButtonExposureManul.UseVisualStyleBackColor = true;
            this.radioButtonExposureManul.MouseClick += new System.Windows.Forms.MouseEventHandler(this.radioButtonExposureManul_MouseClick);
            // 
            // radioButtonExposureAuto
            // 
            resources.ApplyResources(this.radioButtonExposureAuto, "radioButtonExposureAuto");
            this.radioButtonExposureAuto.Name = "radioButtonExposureAuto";
            this.radioButtonExposureAuto.TabStop = true;
            this.mToolTips.SetToolTip(this.radioButtonExposureAuto, resources.GetString("radioButtonExposureAuto.ToolTip"));
            this.radioButtonExposureAuto.UseVisualStyleBackColor = true;
            this.radioButtonExposureAuto.MouseClick += new System.Windows.Forms.MouseEventHandler(this.radioButtonExposureAuto_MouseClick);
            // 
            // bnOpen
            // 
            resources.ApplyResources(this.bnOpen, "bnOpen");
            this.bnOpen.Name = "bnOpen";
            this.mToolTips.SetToolTip(this.bnOpen, resources.GetString("bnOpen.ToolTip"));
            this.bnOpen.UseVisualStyleBackColor = true;
            this.bnOpen.Click += new System.EventHandler(this.bnOpen_Click);
            // 
            // bnEnum
            // 
            resources.ApplyResources(this.bnEnum, "bnEnum");
            this.bnEnum.Name = "bnEnum";
            this.mToolTips.SetToolTip(this.bnEnum, resources.GetString("bnEnum.ToolTip"));
            this.bnEnum.UseVisualStyleBackColor = true;
            this.bnEnum.Click += new System.EventHandler(this.bnEnum_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.mToolTips.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
            // 
            // cbDeviceList
            // 
            resources.ApplyResources(this.cbDeviceList, "cbDeviceList");
            this.cbDeviceList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDeviceList.FormattingEnabled = true;
            this.cbDeviceList.Name = "cbDeviceList";
            this.mToolTips.SetToolTip(this.cbDeviceList, resources.GetString("cbDeviceList.ToolTip"));
            // 
            // btnTiggerSoftware
            // 
            resources.ApplyResources(this.btnTiggerSoftware, "btnTiggerSoftware");
            this.btnTiggerSoftware.Name = "btnTiggerSoftware";
            this.mToolTips.SetToolTip(this.btnTiggerSoftware, resources.GetString("btnTiggerSoftware.ToolTip"));
            this.btnTiggerSoftware.UseVisualStyleBackColor = true;
            this.btnTiggerSoftware.Click += new System.EventHandler(this.TiggerSoftware_Click);
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.cbTriggerSelector);
            this.groupBox3.Controls.Add(this.btnTiggerSoftware);
            this.groupBox3.Controls.Add(this.cbTriggerActivation);
            this.groupBox3.Controls.Add(this.radioButtonTriggerOn);
            this.groupBox3.Controls.Add(this.cbTriggerSource);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.radioButtonTriggerOff);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            this.mToolTips.SetToolTip(this.groupBox3, resources.GetString("groupBox3.ToolTip"));
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            this.mToolTips.SetToolTip(this.label8, resources.GetString("label8.ToolTip"));
            // 
            // cbTriggerSelector
            // 
            resources.ApplyResources(this.cbTriggerSelector, "cbTriggerSelector");
            this.cbTriggerSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTriggerSelector.FormattingEnabled = true;
            this.cbTriggerSelector.Name = "cbTriggerSelector";
            this.mToolTips.SetToolTip(this.cbTriggerSelector, resources.GetString("cbTriggerSelector.ToolTip"));
            this.cbTriggerSelector.SelectedIndexChanged += new System.EventHandler(this.cbTriggerSelector_SelectedIndexChanged);
            // 
            // cbTriggerActivation
            // 
            resources.ApplyResources(this.cbTriggerActivation, "cbTriggerActivation");
            this.cbTriggerActivation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTriggerActivation.FormattingEnabled = true;
            this.cbTriggerActivation.Name = "cbTriggerActivation";
            this.mToolTips.SetToolTip(this.cbTriggerActivation, resources.GetString("cbTriggerActivation.ToolTip"));
            this.cbTriggerActivation.SelectedIndexChanged += new System.EventHandler(this.cbTriggerActivation_SelectedIndexChanged);
            // 
            // cbTriggerSource
            // 
            resources.ApplyResources(this.cbTriggerSource, "cbTriggerSource");
            this.cbTriggerSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTriggerSource.FormattingEnabled = true;
            this.cbTriggerSource.Name = "cbTriggerSource";
            this.mToolTips.SetToolTip(this.cbTriggerSource, resources.GetString("cbTriggerSource.ToolTip"));
            this.cbTriggerSource.SelectedIndexChanged += new System.EventHandler(this.cbTriggerSource_SelectedIndexChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            this.mToolTips.SetToolTip(this.label7, resources.GetString("label7.ToolTip"));
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            this.mToolTips.SetToolTip(this.label6, resources.GetString("label6.ToolTip"));
            // 
            // btnStart
            // 
            resources.ApplyResources(this.btnStart, "btnStart");
            this.btnStart.Name = "btnStart";
            this.mToolTips.SetToolTip(this.btnStart, resources.GetString("btnStart.ToolTip"));
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            resources.ApplyResources(this.btnStop, "btnStop");
            this.btnStop.Name = "btnStop";
            this.mToolTips.SetToolTip(this.btnStop, resources.GetString("btnStop.ToolTip"));
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // bnClose
            // 
            resources.ApplyResources(this.bnClose, "bnClose");
            this.bnClose.Name = "bnClose";
            this.mToolTips.SetToolTip(this.bnClose, resources.GetString("bnClose.ToolTip"));
            this.bnClose.UseVisualStyleBackColor = true;
            this.bnClose.Click += new System.EventHandler(this.bnClose_Click);
            // 
            // checkBoxLivePreview
            // 
            resources.ApplyResources(this.checkBoxLivePreview, "checkBoxLivePreview");
            this.checkBoxLivePreview.Name = "checkBoxLivePreview";
            this.mToolTips.SetToolTip(this.checkBoxLivePreview, resources.GetString("checkBoxLivePreview.ToolTip"));
            this.checkBoxLivePreview.UseVisualStyleBackColor = true;
            this.checkBoxLivePreview.CheckedChanged += new System.EventHandler(this.checkBoxLivePreview_CheckedChanged);
            // 
            // MvVPCameraToolEditV2
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "MvVPCameraToolEditV2";
            this.mToolTips.SetToolTip(this, resources.GetString("$this.ToolTip"));
            ((System.ComponentModel.ISupportInitialize)(this.sbpIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpStatusCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpStatusMessage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpProcessingTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpTotalTime)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tpgSettings.ResumeLayout(false);
            this.tpgSettings.PerformLayout();
            this.mainSplitContainer.Panel1.ResumeLayout(false);
            this.mainSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).EndInit();
            this.mainSplitContainer.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}

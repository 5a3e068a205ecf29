/*
 * Provides the settings panel for a camera acquisition tool, hosted inside a base tool-edit
 * control. It lists connected GigE and USB3 cameras in a combo box, opens the chosen one through
 * the Subject tool, and keeps exposure, gain, trigger and output controls in step with that tool.
 * Most handlers write one setting to Subject and then call EnableControl, which reads every value
 * back from the camera and refreshes the controls. m_stDeviceList is filled by enumeration and
 * indexed by Open, so enumeration must come first. Continuous grabbing runs on a worker thread
 * that shares the bIsContinue flag with the UI thread; the stop, close and dispose paths clear it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Cognex.VisionPro;

namespace MvCameraAcqTool
{
    /// <summary>
    /// Shown in the designer toolbox. The tab control, toolbar, status bar and record display that
    /// InitializeComponent configures are inherited from the base edit control rather than declared
    /// here.
    /// </summary>
    [ToolboxItem(true)]
    public class MvVPCameraToolEditV2 : CogToolEditControlBaseV2
    {
        /// <summary>
        /// Loop condition for the grab worker. The start, stop and close handlers and Dispose write
        /// it, and ContinueGetFrame reads it on the worker thread.
        /// </summary>
        private bool bIsContinue = false;
        /// <summary>
        /// Holds the most recent worker and is never reset to null. Later stop or close clicks
        /// therefore join a thread that has already finished, and Join returns at once for such a
        /// thread.
        /// </summary>
        private Thread bnContinueModeThread = null;

        private IContainer components;
        private CheckBox chkCopyTwice;
        private RadioButton bnInverter;
        private RadioButton bnGpo;
        private Label label11;
        private Label label10;
        private RadioButton radioButtonTriggerOff;
        private RadioButton radioButtonTriggerOn;
        private GroupBox groupBox1;
        private TrackBar trackBarGain;
        private Label label5;
        private Label label4;
        private TextBox tbExposure;
        private Label label3;
        private Label label2;
        private RadioButton radioButtonExposureManul;
        private RadioButton radioButtonExposureAuto;
        private Button bnOpen;
        private Button bnEnum;
        private Label label1;
        private ComboBox cbDeviceList;
        private TextBox textBoxGain;
        private GroupBox groupBox3;
        private Label label6;
        private Button btnTiggerSoftware;
        private Label label7;
        private ComboBox cbTriggerSource;
        private ComboBox cbTriggerActivation;
        private GroupBox groupBox4;
        private Button btnContinueGrabOn;
        private Button btnContinueGrabOff;
        private Button bnClose;
        /// <summary>
        /// Enumeration result shared by DeviceListAcq and bnOpen_Click. A zero nDeviceNum means
        /// either that enumeration failed or that it found no camera.
        /// </summary>
        MvCamCtrl.NET.MyCamera.MV_CC_DEVICE_INFO_LIST m_stDeviceList = new MvCamCtrl.NET.MyCamera.MV_CC_DEVICE_INFO_LIST();


        //---------------------------------------------------------------------
        // Constructor
        //---------------------------------------------------------------------
        public MvVPCameraToolEditV2()
            : base(false)
        {
            // Creates the child controls and wires their handlers. From here on, any code that
            // assigns Checked or SelectedIndex also raises those handlers.
            InitializeComponent();
            // The electric toolbar button of the base editor is hidden for this tool.
            tbbElectric.Visible = false;
        }


        //---------------------------------------------------------------------
        // Subject property
        //---------------------------------------------------------------------
        [Browsable(false),
        DesignerSerializationVisibility(
           DesignerSerializationVisibility.Hidden)]
        public MvCameraAcqTool Subject
        {
            get
            {
                // The as-cast yields null when no subject is set or when the subject is of another
                // type, which is why the handlers test Subject for null.
                return GetSubject() as MvCameraAcqTool;
            }
            set
            {
                // DeviceListAcq uses this setter to attach a new tool when none is present.
                SetSubject(value);
            }
        }


        //---------------------------------------------------------------------
        // Event Handlers
        //---------------------------------------------------------------------
        protected override void InitializeFromSubject()
        {
            // Runs each time the editor attaches to a subject. The panel then rebuilds the
            // copy-twice box, the device list and, for an open camera, both trigger lists.
            base.InitializeFromSubject();
            SetupSettingsTab();

            // Replaces a null Subject with a new tool, so the Subject reads that follow have an
            // object to call.
            DeviceListAcq();

            // The trigger lists are rebuilt only for an already open camera. SelectedIndex is
            // taken straight from nCurValue, so the combo order must match SupportValueList order.
            if (Subject.bIsOpened)
            {
                cbTriggerSource.Items.Clear();
                cbTriggerActivation.ResetText();

                MvCameraAcqTool.EnumInfo enumValue = Subject.TriggerSource;

                cbTriggerSource.Items.AddRange(enumValue.SupportValueList.ToArray());

                if (cbTriggerSource.Items.Count > 0)
                {
                    // Setting SelectedIndex outside the item range throws
                    // ArgumentOutOfRangeException, so nCurValue must be a valid position in
                    // SupportValueList.
                    cbTriggerSource.SelectedIndex = enumValue.nCurValue;
                }

                cbTriggerActivation.Items.Clear();
                cbTriggerActivation.ResetText();

                enumValue = Subject.TriggerActivation;

                cbTriggerActivation.Items.AddRange(enumValue.SupportValueList.ToArray());

                if (cbTriggerActivation.Items.Count > 0)
                {
                    cbTriggerActivation.SelectedIndex = enumValue.nCurValue;
                }
            }
            // EnableControl does not touch the two continuous-grab buttons, so they are set from
            // the open state separately. Both are enabled for an open camera, even though no grab
            // has been started.
            EnableControl(Subject.bIsOpened);
            btnContinueGrabOff.Enabled = Subject.bIsOpened;
            btnContinueGrabOn.Enabled = Subject.bIsOpened;
        }


        protected override void SubjectValuesChanged(
            object sender,
            CogChangedEventArgs e)
        {
            base.SubjectValuesChanged(sender, e);
            // The settings tab is refreshed only when this state bit is set in the change flags;
            // other changes leave the copy-twice box as it is.
            if ((e.StateFlags & MvCameraAcqTool.SfCopyTwice) != 0)
            {
                SetupSettingsTab();
            }
        }


        /// <summary>
        /// Called when the subject's in-use state changes.
        /// </summary>
        protected override void SubjectInUseChanged()
        {
            base.SubjectInUseChanged();
            bool enabled = false;
            // Copy-twice is editable only while a subject exists and is not in use.
            // EnableControl(true) below enables it too, but the assignment after it wins because
            // it comes last.
            if (Subject != null && !SubjectInUse)
            {
                enabled = true;

            }

            // Only an open camera refreshes the setting controls. For a closed camera their
            // enabled state is left unchanged.
            if (Subject != null && Subject.bIsOpened)
            {
                EnableControl(true);
            }

            // This must stay after EnableControl, or the in-use state would be overwritten.
            chkCopyTwice.Enabled = enabled;

        }


        //---------------------------------------------------------------------
        // GUI Setup
        //---------------------------------------------------------------------
        void SetupSettingsTab()
        {
            AssertSafe();

            // The box is checked only when a subject exists and its CopyTwice is true.
            bool bChecked = false;
            if (Subject != null && Subject.CopyTwice)
            {
                bChecked = true;

            }
            // Setting Checked raises chkCopyTwice_CheckedChanged, which writes the same value back
            // to the subject unless the subject is in use.
            chkCopyTwice.Checked = bChecked;

            bool bEnabled = false;
            if (Subject != null)
            {
                bEnabled = true;

            }
            // This enables the box even while the subject is in use. SubjectInUseChanged narrows
            // that afterwards.
            chkCopyTwice.Enabled = bEnabled;


        }

        /// <summary>
        /// Pushes the box state to the tool only when a subject is attached and not in use.
        /// Otherwise the box changes and the tool keeps its value.
        /// </summary>
        private void chkCopyTwice_CheckedChanged(object sender, EventArgs e)
        {
            if (Subject == null)
            {
                return;
            }

            if (SubjectInUse)
            {
                return;
            }

            Subject.CopyTwice = chkCopyTwice.Checked;

        }

        /// <summary>
        /// A non-zero code is appended in hex, e.g. 255 gives "Error =FF". Known codes also get a
        /// description; other codes get none.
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
                // {0:X} gives uppercase hex with no prefix or padding. A negative code therefore
                // shows as its two's-complement form, so -1 appears as FFFFFFFF.
                errorMsg = csMessage + ": Error =" + String.Format("{0:X}", nErrorNum);
            }

            switch (nErrorNum)
            {
                case MvCamCtrl.NET.MyCamera.MV_E_HANDLE: errorMsg += " Error or invalid handle "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_SUPPORT: errorMsg += " Not supported function "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_BUFOVER: errorMsg += " Cache is full "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_CALLORDER: errorMsg += " Function calling order error "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_PARAMETER: errorMsg += " Incorrect parameter "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_RESOURCE: errorMsg += " Applying resource failed "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_NODATA: errorMsg += " No data "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_PRECONDITION: errorMsg += " Precondition error, or running environment changed "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_VERSION: errorMsg += " Version mismatches "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_NOENOUGH_BUF: errorMsg += " Insufficient memory "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_UNKNOW: errorMsg += " Unknown error "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_GC_GENERIC: errorMsg += " General error "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_GC_ACCESS: errorMsg += " Node accessing condition error "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_ACCESS_DENIED: errorMsg += " No permission "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_BUSY: errorMsg += " Device is busy, or network disconnected "; break;
                case MvCamCtrl.NET.MyCamera.MV_E_NETER: errorMsg += " Network error "; break;
            }

            // The message box is modal and blocks the UI thread until it is dismissed.
            MessageBox.Show(errorMsg, "PROMPT");
        }


        private void DeviceListAcq()
        {
            if (Subject == null)
            {
                // A fresh tool is created so enumeration always has a subject to call through.
                Subject = new MvCameraAcqTool();
            }
            // 提前回收内存垃圾 尽量避免算法时弹出垃圾回收导致耗时
            System.GC.Collect();

            cbDeviceList.Items.Clear();
            // ch:创建设备列表 | en:Create Device List
            m_stDeviceList.nDeviceNum = 0;
            // The count is zeroed before enumerating, and bnOpen treats zero as "nothing to open".
            // On failure the list stays empty and no error is shown.
            int nRet = Subject.EnumDeivce(ref m_stDeviceList);
            if (0 != nRet)
            {
                return;
            }
            // ch:在窗体列表中显示型号名字 | en:Display model name in the form list
            for (int i = 0; i < m_stDeviceList.nDeviceNum; i++)
            {
                // Each combo item is added in device-list order; bnOpen indexes pDeviceInfo with
                // the combo's SelectedIndex.
                MvCamCtrl.NET.MyCamera.MV_CC_DEVICE_INFO device =
                    (MvCamCtrl.NET.MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_stDeviceList.pDeviceInfo[i], typeof(MvCamCtrl.NET.MyCamera.MV_CC_DEVICE_INFO));

                // Only GigE and USB3 devices get an item. Devices of any other transport layer
                // type are skipped.
                if (device.nTLayerType == MvCamCtrl.NET.MyCamera.MV_GIGE_DEVICE)
                {
                    // SpecialInfo holds transport-specific bytes. ByteToStruct reads them in the
                    // GigE layout, which is valid only because the layer type was checked first.
                    MvCamCtrl.NET.MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MvCamCtrl.NET.MyCamera.MV_GIGE_DEVICE_INFO)MvCamCtrl.NET.MyCamera.ByteToStruct(device.SpecialInfo.stGigEInfo, typeof(MvCamCtrl.NET.MyCamera.MV_GIGE_DEVICE_INFO));
                    // A user-defined name is shown when set, otherwise manufacturer and model. The
                    // serial is always in parentheses, and the open camera is found again by that
                    // serial below.
                    if (gigeInfo.chUserDefinedName != "")
                    {
                        cbDeviceList.Items.Add("GEV: " + gigeInfo.chUserDefinedName + " (" + gigeInfo.chSerialNumber + ")");
                    }
                    else
                    {
                        cbDeviceList.Items.Add("GEV: " + gigeInfo.chManufacturerName + " " + gigeInfo.chModelName + " (" + gigeInfo.chSerialNumber + ")");
                    }
                }
                else if (device.nTLayerType == MvCamCtrl.NET.MyCamera.MV_USB_DEVICE)
                {
                    // Same pattern for USB3: the layer check decides which layout the bytes are
                    // read as.
                    MvCamCtrl.NET.MyCamera.MV_USB3_DEVICE_INFO usbInfo = (MvCamCtrl.NET.MyCamera.MV_USB3_DEVICE_INFO)MvCamCtrl.NET.MyCamera.ByteToStruct(device.SpecialInfo.stUsb3VInfo, typeof(MvCamCtrl.NET.MyCamera.MV_USB3_DEVICE_INFO));
                    if (usbInfo.chUserDefinedName != "")
                    {
                        cbDeviceList.Items.Add("U3V: " + usbInfo.chUserDefinedName + " (" + usbInfo.chSerialNumber + ")");
                    }
                    else
                    {
                        cbDeviceList.Items.Add("U3V: " + usbInfo.chManufacturerName + " " + usbInfo.chModelName + " (" + usbInfo.chSerialNumber + ")");
                    }
                }
            }

            // ch:选择第一项 | en:Select the first item
            if (Subject.bIsOpened)
            {
                // The open camera is reselected by substring match on its serial. If several items
                // contain it, the last match stays selected.
                string sn = Subject.CameraSn;
                for (int i = 0; i < cbDeviceList.Items.Count; i++)
                {
                    if (cbDeviceList.Items[i].ToString().Contains(sn))
                    {
                        cbDeviceList.SelectedIndex = i;
                    }
                }


            }
            else
            {
                // With no camera open, the first device is preselected, but only when at least one
                // was found.
                if (m_stDeviceList.nDeviceNum != 0)
                {
                    cbDeviceList.SelectedIndex = 0;
                }
            }

        }

        private void bnEnum_Click(object sender, EventArgs e)
        {
            // Re-enumeration is reachable only while the camera is closed, because EnableControl
            // disables bnEnum whenever it is open.
            DeviceListAcq();
        }

        private void bnOpen_Click(object sender, EventArgs e)
        {
            // Opening needs both a non-empty device list and a selection; -1 means nothing is
            // selected.
            if (0 == m_stDeviceList.nDeviceNum || -1 == cbDeviceList.SelectedIndex)
            {
                return;
            }
            if (Subject == null)
            {
                return;
            }

            // PtrToStructure reads the native device record at the selected position into a
            // managed struct, which OpenDevice then receives.
            MvCamCtrl.NET.MyCamera.MV_CC_DEVICE_INFO device =
      (MvCamCtrl.NET.MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(m_stDeviceList.pDeviceInfo[cbDeviceList.SelectedIndex], typeof(MvCamCtrl.NET.MyCamera.MV_CC_DEVICE_INFO));

            //  ch:打开设备 | en:Open device
            int nRet = Subject.OpenDevice(device);
            // Any non-zero return counts as failure. The controls stay in the closed state, and
            // the code is shown in hex.
            if (0 != nRet)
            {
                ShowErrorMsg("Device open fail!", nRet);
                return;
            }
            // The lists are filled here with no selection; EnableControl below selects the current
            // source and activation.
            cbTriggerSource.Items.Clear();
            MvCameraAcqTool.EnumInfo enumValue = Subject.TriggerSource;
            cbTriggerSource.Items.AddRange(enumValue.SupportValueList.ToArray());

            cbTriggerActivation.Items.Clear();

            enumValue = Subject.TriggerActivation;

            cbTriggerActivation.Items.AddRange(enumValue.SupportValueList.ToArray());

            EnableControl(true);
            // After opening, continuous grab is off, so only the start button is offered.
            btnContinueGrabOff.Enabled = false;
            btnContinueGrabOn.Enabled = true;
        }

        /// <summary>
        /// The slider range is 0 to 25, set by its Maximum. The text box shows the gain read back
        /// from the tool rather than the slider value.
        /// </summary>
        private void trackBarGain_Scroll(object sender, EventArgs e)
        {
            Subject.AnalogGain = trackBarGain.Value;
            // The text shows the value the tool holds after the write, not the slider position
            // itself.
            textBoxGain.Text = Subject.AnalogGain.ToString();
        }

        private void bnTriggerModeOn_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires for both checking and unchecking. The Checked test lets only
            // the newly checked button act, so switching between On and Off writes TriggerMode
            // once.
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
        private void TiggerSoftware_Click(object sender, EventArgs e)
        {
            if (Subject != null)
            {
                // Writes 1. EnableControl enables this button only when trigger mode is on and
                // Software is the selected source.
                Subject.TriggerSoftware = 1;
            }
        }

        private void bnGpo_CheckedChanged(object sender, EventArgs e)
        {
            // Only the checked transition writes, and it writes true. bnGpo and bnInverter share
            // groupBox4, so checking one unchecks the other.
            if (bnGpo.Checked && Subject != null)
            {
                Subject.GPO = true;
            }

        }

        private void bnInverter_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void cbTriggerSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This also fires when EnableControl or InitializeFromSubject sets SelectedIndex. It
            // does nothing while trigger mode is off.
            if (radioButtonTriggerOn.Checked && Subject != null)
            {
                MvCameraAcqTool.EnumInfo enumValue = Subject.TriggerSource;
                // The chosen text is matched against the supported values, and its position
                // becomes nCurValue before the whole EnumInfo is written back.
                for (int i = 0; i < enumValue.SupportValueList.Count; ++i)
                {
                    // The comparison is exact, case-sensitive string equality. If no entry
                    // matches, nothing is written and nCurValue stays as read.
                    if (enumValue.SupportValueList[i] == cbTriggerSource.Text)
                    {
                        enumValue.nCurValue = i;
                        Subject.TriggerSource = enumValue;
                    }
                }
                // The activation list is rebuilt after the source changes because it is read back
                // from the device again.
                cbTriggerActivation.Items.Clear();
                cbTriggerActivation.ResetText();

                enumValue = Subject.TriggerActivation;

                cbTriggerActivation.Items.AddRange(enumValue.SupportValueList.ToArray());
                // EnableControl may set SelectedIndex and re-enter this handler. Re-entry stops
                // because the index then already equals nCurValue.
                EnableControl(true);
            }

        }

        private void tbrButtons_ButtonClick_1(object sender, ToolBarButtonClickEventArgs e)
        {

        }

        /// <summary>
        /// Device selection and enumeration are enabled only while closed; the setting groups only
        /// while open. When open, every control is refreshed from the camera.
        /// </summary>
        void EnableControl(bool bIsOpen)
        {
            cbDeviceList.Enabled = !bIsOpen;
            bnEnum.Enabled = !bIsOpen;
            chkCopyTwice.Enabled = bIsOpen;
            groupBox1.Enabled = bIsOpen;
            groupBox3.Enabled = bIsOpen;
            groupBox4.Enabled = bIsOpen;
            if (bIsOpen)
            {
                bnOpen.Enabled = false;
                bnClose.Enabled = true;

                // Setting Checked raises the radio buttons' CheckedChanged handlers, which write
                // the same value back and call EnableControl again. This settles because the
                // values already match.
                radioButtonExposureAuto.Checked = Subject.AutoExposure;
                radioButtonExposureManul.Checked = !Subject.AutoExposure;
                // Values are shown with default ToString formatting. tbExposure_Leave parses the
                // exposure text back.
                tbExposure.Text = Subject.ExposureTime.ToString();
                textBoxGain.Text = Subject.AnalogGain.ToString();

                radioButtonTriggerOn.Checked = Subject.TriggerMode;
                radioButtonTriggerOff.Checked = !Subject.TriggerMode;

                // Both trigger lists are usable only while trigger mode is on.
                cbTriggerSource.Enabled = Subject.TriggerMode;
                cbTriggerActivation.Enabled = Subject.TriggerMode;

                if (cbTriggerSource.Enabled)
                {

                    MvCameraAcqTool.EnumInfo enumValue = Subject.TriggerSource;
                    // The index is set only when it differs. An assignment raises
                    // SelectedIndexChanged, which calls EnableControl again, so the comparison is
                    // what stops the recursion.
                    if (cbTriggerSource.Items != null && cbTriggerSource.Items.Count > 0 && cbTriggerSource.SelectedIndex != enumValue.nCurValue)
                    {
                        cbTriggerSource.SelectedIndex = enumValue.nCurValue;
                    }
                    // The software trigger button is enabled only when the selected source text is
                    // exactly "Software".
                    if (cbTriggerSource.SelectedItem != null && cbTriggerSource.SelectedItem.ToString() == "Software")
                    {
                        btnTiggerSoftware.Enabled = true;
                    }
                    else
                    {
                        btnTiggerSoftware.Enabled = false;
                    }
                    enumValue = Subject.TriggerActivation;
                    if (cbTriggerActivation.Items != null && cbTriggerActivation.Items.Count > 0 && cbTriggerActivation.SelectedIndex != enumValue.nCurValue)
                    {
                        cbTriggerActivation.SelectedIndex = enumValue.nCurValue;
                    }
                }
                else
                {
                    // With trigger mode off, the software trigger stays disabled whatever source
                    // is selected.
                    btnTiggerSoftware.Enabled = false;
                }
            }
            else
            {
                // The closed branch reads no values, so the disabled controls keep the last
                // settings read from the camera.
                bnOpen.Enabled = true;
                bnClose.Enabled = false;
            }

        }

        private void tbExposure_Leave(object sender, EventArgs e)
        {
            float exposure;
            // Text that does not parse as a float is ignored, and the camera keeps its previous
            // exposure.
            if (float.TryParse(tbExposure.Text, out exposure))
            {
                // float.TryParse with no culture argument uses the current culture, so the
                // accepted decimal separator follows the system locale.
                Subject.ExposureTime = exposure;
            }
        }

        private void radioButtonExposureAuto_CheckedChanged(object sender, EventArgs e)
        {
            // EnableControl then unchecks radioButtonExposureManul. That raises no write, because
            // that button acts only on Leave.
            if (radioButtonExposureAuto.Checked && Subject != null)
            {
                Subject.AutoExposure = true;
                EnableControl(true);
            }

        }

        /// <summary>
        /// Manual exposure is applied when focus leaves this button, not when it becomes checked.
        /// </summary>
        private void radioButtonExposureManul_Leave(object sender, EventArgs e)
        {
            if (radioButtonExposureManul.Checked && Subject != null)
            {
                Subject.AutoExposure = false;
                EnableControl(true);
            }
        }

        private void btnContinueGrabOn_Click(object sender, EventArgs e)
        {
            if (Subject != null)
            {
                // 设置连续采集模式

                Subject.SetContinueMode(true);
            }

            // The flag is set before the thread starts so the loop's first check already sees it
            // true; setting it afterwards could let the thread exit at once.
            bIsContinue = true;

            // A new thread is created for each click. Thread defaults to foreground, so a running
            // loop keeps the process alive until bIsContinue is cleared.
            bnContinueModeThread = new Thread(ContinueGetFrame);

            bnContinueModeThread.Start();


            btnContinueGrabOff.Enabled = true;
            // Disabling the start button keeps a second click from starting another loop while
            // this one runs.
            btnContinueGrabOn.Enabled = false;
        }
        //相机连续采图
        public void ContinueGetFrame()
        {
            // Runs on the worker thread started by the continuous-grab button and grabs one frame
            // per pass. The flag is cleared from the UI thread by the stop button, Close and
            // Dispose, so the loop ends only after the GetOneFrame call in progress returns.
            while (bIsContinue)
            {
                // Each pass is one blocking grab call with no delay, so the loop rate is set by
                // how long GetOneFrame takes.
                Subject.GetOneFrame();
            }

        }

        private async void btnContinueGrabOff_Click(object sender, EventArgs e)
        {
            // The worker is awaited after the flag is cleared, so no frame is in flight when the
            // image buffer below is cleared, and the start button comes back only then.
            bIsContinue = false;

            btnContinueGrabOff.Enabled = false;
            if (bnContinueModeThread != null)
            {
                // Join runs on a thread-pool thread so the UI stays responsive. The await resumes
                // on the UI thread, where the control updates below are allowed.
                await Task.Run(() => bnContinueModeThread.Join());
            }
            btnContinueGrabOn.Enabled = true;

            if (Subject != null)
            {
                Subject.ClearImageBuffer();
            }
        }

        private async void bnClose_Click(object sender, EventArgs e)
        {
            // With no subject, Close does nothing, and the grab flag is left as it is.
            if (Subject == null)
            {
                return;
            }
            // The grab loop is stopped and awaited before the device closes, so it makes no call
            // against the closed device.
            bIsContinue = false;
            if (bnContinueModeThread != null)
            {
                await Task.Run(() => bnContinueModeThread.Join());
            }
            Subject.CloseDevice();
            // Returns the panel to the closed state: Open and device selection come back, and the
            // setting groups are disabled.
            EnableControl(false);
            btnContinueGrabOff.Enabled = false;
            btnContinueGrabOn.Enabled = false;
        }


        protected override void Dispose(bool disposing)
        {
            // The flag is cleared first so a running grab loop stops once its current frame
            // returns, even when the panel is disposed without Close.
            bIsContinue = false;
            // Only the owned component container is disposed here. Base disposal then runs last.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }


        #region Component Designer generated code

        /// <summary>
        /// Text, position and size come from the resource file through ApplyResources. Code sets
        /// only event wiring and a few properties, such as trackBarGain.Maximum. Most radio buttons
        /// react to CheckedChanged, but radioButtonExposureManul and tbExposure react to Leave.
        /// cbDeviceList and cbTriggerActivation have no change handler, so the device choice is
        /// read only when Open is clicked. Every BeginInit and SuspendLayout here is matched by an
        /// EndInit or ResumeLayout at the end, so layout runs once after all properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MvVPCameraToolEditV2));
            this.chkCopyTwice = new System.Windows.Forms.CheckBox();
            this.bnInverter = new System.Windows.Forms.RadioButton();
            this.bnGpo = new System.Windows.Forms.RadioButton();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.radioButtonTriggerOff = new System.Windows.Forms.RadioButton();
            this.radioButtonTriggerOn = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBoxGain = new System.Windows.Forms.TextBox();
            this.trackBarGain = new System.Windows.Forms.TrackBar();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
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
            this.cbTriggerActivation = new System.Windows.Forms.ComboBox();
            this.cbTriggerSource = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.btnContinueGrabOn = new System.Windows.Forms.Button();
            this.btnContinueGrabOff = new System.Windows.Forms.Button();
            this.bnClose = new System.Windows.Forms.Button();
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
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGain)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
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
            this.imlButtons.Images.SetKeyName(0, "");
            this.imlButtons.Images.SetKeyName(1, "");
            this.imlButtons.Images.SetKeyName(2, "");
            this.imlButtons.Images.SetKeyName(3, "");
            this.imlButtons.Images.SetKeyName(4, "");
            this.imlButtons.Images.SetKeyName(5, "");
            this.imlButtons.Images.SetKeyName(6, "");
            this.imlButtons.Images.SetKeyName(7, "");
            this.imlButtons.Images.SetKeyName(8, "");
            this.imlButtons.Images.SetKeyName(9, "");
            this.imlButtons.Images.SetKeyName(10, "");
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
            this.tpgSettings.Controls.Add(this.btnContinueGrabOff);
            this.tpgSettings.Controls.Add(this.btnContinueGrabOn);
            this.tpgSettings.Controls.Add(this.groupBox4);
            this.tpgSettings.Controls.Add(this.groupBox3);
            this.tpgSettings.Controls.Add(this.groupBox1);
            this.tpgSettings.Controls.Add(this.bnClose);
            this.tpgSettings.Controls.Add(this.bnOpen);
            this.tpgSettings.Controls.Add(this.bnEnum);
            this.tpgSettings.Controls.Add(this.label1);
            this.tpgSettings.Controls.Add(this.cbDeviceList);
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
            // mainSplitContainer.Panel1
            // 
            resources.ApplyResources(this.mainSplitContainer.Panel1, "mainSplitContainer.Panel1");
            this.mToolTips.SetToolTip(this.mainSplitContainer.Panel1, resources.GetString("mainSplitContainer.Panel1.ToolTip"));
            // 
            // mainSplitContainer.Panel2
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
            // bnInverter
            // 
            resources.ApplyResources(this.bnInverter, "bnInverter");
            this.bnInverter.Name = "bnInverter";
            this.bnInverter.TabStop = true;
            this.mToolTips.SetToolTip(this.bnInverter, resources.GetString("bnInverter.ToolTip"));
            this.bnInverter.UseVisualStyleBackColor = true;
            this.bnInverter.CheckedChanged += new System.EventHandler(this.bnInverter_CheckedChanged);
            // 
            // bnGpo
            // 
            resources.ApplyResources(this.bnGpo, "bnGpo");
            this.bnGpo.Name = "bnGpo";
            this.bnGpo.TabStop = true;
            this.mToolTips.SetToolTip(this.bnGpo, resources.GetString("bnGpo.ToolTip"));
            this.bnGpo.UseVisualStyleBackColor = true;
            this.bnGpo.CheckedChanged += new System.EventHandler(this.bnGpo_CheckedChanged);
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            this.mToolTips.SetToolTip(this.label11, resources.GetString("label11.ToolTip"));
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            this.mToolTips.SetToolTip(this.label10, resources.GetString("label10.ToolTip"));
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
            this.groupBox1.Controls.Add(this.textBoxGain);
            this.groupBox1.Controls.Add(this.trackBarGain);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.tbExposure);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.radioButtonExposureManul);
            this.groupBox1.Controls.Add(this.radioButtonExposureAuto);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            this.mToolTips.SetToolTip(this.groupBox1, resources.GetString("groupBox1.ToolTip"));
            // 
            // textBoxGain
            // 
            resources.ApplyResources(this.textBoxGain, "textBoxGain");
            this.textBoxGain.Name = "textBoxGain";
            this.mToolTips.SetToolTip(this.textBoxGain, resources.GetString("textBoxGain.ToolTip"));
            // 
            // trackBarGain
            // 
            resources.ApplyResources(this.trackBarGain, "trackBarGain");
            this.trackBarGain.Maximum = 25;
            this.trackBarGain.Name = "trackBarGain";
            this.mToolTips.SetToolTip(this.trackBarGain, resources.GetString("trackBarGain.ToolTip"));
            this.trackBarGain.Scroll += new System.EventHandler(this.trackBarGain_Scroll);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.mToolTips.SetToolTip(this.label5, resources.GetString("label5.ToolTip"));
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.mToolTips.SetToolTip(this.label4, resources.GetString("label4.ToolTip"));
            // 
            // tbExposure
            // 
            resources.ApplyResources(this.tbExposure, "tbExposure");
            this.tbExposure.Name = "tbExposure";
            this.mToolTips.SetToolTip(this.tbExposure, resources.GetString("tbExposure.ToolTip"));
            this.tbExposure.Leave += new System.EventHandler(this.tbExposure_Leave);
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
            this.radioButtonExposureManul.Leave += new System.EventHandler(this.radioButtonExposureManul_Leave);
            // 
            // radioButtonExposureAuto
            // 
            resources.ApplyResources(this.radioButtonExposureAuto, "radioButtonExposureAuto");
            this.radioButtonExposureAuto.Name = "radioButtonExposureAuto";
            this.radioButtonExposureAuto.TabStop = true;
            this.mToolTips.SetToolTip(this.radioButtonExposureAuto, resources.GetString("radioButtonExposureAuto.ToolTip"));
            this.radioButtonExposureAuto.UseVisualStyleBackColor = true;
            this.radioButtonExposureAuto.CheckedChanged += new System.EventHandler(this.radioButtonExposureAuto_CheckedChanged);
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
            // cbTriggerActivation
            // 
            resources.ApplyResources(this.cbTriggerActivation, "cbTriggerActivation");
            this.cbTriggerActivation.FormattingEnabled = true;
            this.cbTriggerActivation.Name = "cbTriggerActivation";
            this.mToolTips.SetToolTip(this.cbTriggerActivation, resources.GetString("cbTriggerActivation.ToolTip"));
            // 
            // cbTriggerSource
            // 
            resources.ApplyResources(this.cbTriggerSource, "cbTriggerSource");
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
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.label10);
            this.groupBox4.Controls.Add(this.bnInverter);
            this.groupBox4.Controls.Add(this.label11);
            this.groupBox4.Controls.Add(this.bnGpo);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            this.mToolTips.SetToolTip(this.groupBox4, resources.GetString("groupBox4.ToolTip"));
            // 
            // btnContinueGrabOn
            // 
            resources.ApplyResources(this.btnContinueGrabOn, "btnContinueGrabOn");
            this.btnContinueGrabOn.Name = "btnContinueGrabOn";
            this.mToolTips.SetToolTip(this.btnContinueGrabOn, resources.GetString("btnContinueGrabOn.ToolTip"));
            this.btnContinueGrabOn.UseVisualStyleBackColor = true;
            this.btnContinueGrabOn.Click += new System.EventHandler(this.btnContinueGrabOn_Click);
            // 
            // btnContinueGrabOff
            // 
            resources.ApplyResources(this.btnContinueGrabOff, "btnContinueGrabOff");
            this.btnContinueGrabOff.Name = "btnContinueGrabOff";
            this.mToolTips.SetToolTip(this.btnContinueGrabOff, resources.GetString("btnContinueGrabOff.ToolTip"));
            this.btnContinueGrabOff.UseVisualStyleBackColor = true;
            this.btnContinueGrabOff.Click += new System.EventHandler(this.btnContinueGrabOff_Click);
            // 
            // bnClose
            // 
            resources.ApplyResources(this.bnClose, "bnClose");
            this.bnClose.Name = "bnClose";
            this.mToolTips.SetToolTip(this.bnClose, resources.GetString("bnClose.ToolTip"));
            this.bnClose.UseVisualStyleBackColor = true;
            this.bnClose.Click += new System.EventHandler(this.bnClose_Click);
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
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGain)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


    }
}

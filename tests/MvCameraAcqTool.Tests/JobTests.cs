/*
 * Drives the camera acquisition tool and its editor the way a user would, with one xUnit test for
 * each job: listing devices, opening and closing, running, exposure and gain, region, timeout and
 * copying, triggering, start/stop and live preview, custom parameter tabs, script calls, cloning
 * and output format. Each test passes a callback to Ui.Run, which receives a host h that exposes
 * the tool, the editor and the texts collected in h.Boxes. Many tests assert both what the editor
 * shows and what the device parameters hold afterwards, read through the helpers imported from
 * Host. ParamsPage wraps one custom parameter tab and reaches its private controls and event by
 * reflection, so tests can work its buttons.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Cognex.VisionPro;
using MvCamCtrl.NET;
using Xunit;
using static MvCameraAcqTool.Tests.Host;
using Tool = MvCameraAcqTool.MvCameraAcqTool;

namespace MvCameraAcqTool.Tests
{
    /// <summary>One test per job A1 to A12 of SCOPE.md, through the editor as a user drives it.</summary>
    public class JobTests
    {
        // The stand-in's cameras: GigE Mono8, USB3 Bayer with PreampGain, and GenTL ones on capture
        // cards (GigE Mono8, Camera Link Bayer, CoaXPress Mono8 with HB, XoF Bayer).
        internal const string GigE = "GV0203", Usb = "U30101", GenTLGigE = "GT0302", CameraLink = "CL0404", Cxp = "CX0505", Xof = "XF0606";
        /// <summary>
        /// Titles the tests use to find the camera and frame-grabber parameter tabs; a GigE device
        /// gets only the first, while the GenTL device in A10 gets both.
        /// </summary>
        internal const string CameraTab = "相机参数", GrabberTab = "采集卡参数";

        [Fact]
        public void A1_EnumButtonListsEveryLayerByNameAndSerial()
        {
            Ui.Run(h =>
            {
                h.Click("bnEnum");
                // Each entry is the layer prefix, a model or user name, and the serial in
                // parentheses; the order must match exactly, not just the set.
                Assert.Equal(new[]
                {
                    "CML: SimVision SV-CL1600C (CL0404)", "CXP: Inspect (CX0505)", "GEV: SimVision SV-GT800M (GT0302)",
                    "GEV: SimVision SV-GE1280M (GV0203)", "U3V: Bench (U30101)", "XOF: SimVision SV-XF1280C (XF0606)",
                }, h.F<ComboBox>("cbDeviceList").Items.Cast<string>());
                Assert.Equal(0, h.F<ComboBox>("cbDeviceList").SelectedIndex);
                // The tool's own enumeration has to agree with the combo and find all six devices.
                var list = new MyCamera.MV_CC_DEVICE_INFO_LIST();
                Ok(h.Tool.EnumDeivce(ref list));
                Assert.Equal(6u, list.nDeviceNum);
            });
        }

        [Fact]
        public void A2_OpenButtonOpensSharesAndSeedsTheTool()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                IParameters p = h.Tool.Parameters;
                Assert.Equal(GigE, h.Tool.CameraSn);
                Assert.Equal(1, Sharers(GigE));
                Assert.Equal(0u, Enum(p, "AcquisitionMode"));            // single frame
                Assert.Equal(8164, Int(p, "GevSCPSPacketSize").nCurValue); // the link's largest packet
                Assert.Equal(1, Int(p, "TLParamsLocked").nCurValue);       // grabbing
                Assert.Equal(Int(p, "Width").nCurValue, h.Tool.ImageWidth);
                Assert.Equal(Float(p, "ExposureTime"), h.Tool.ExposureTime, 3);
                Assert.Equal(h.Tool.ImageWidth.ToString(), h.F<TextBox>("tbWidth").Text);
                // Only one trigger selector is offered for this camera.
                Assert.Equal(new[] { "FrameStart" }, h.F<ComboBox>("cbTriggerSelector").Items.Cast<string>());
                Assert.NotNull(h.Tab(CameraTab));
                Assert.Null(h.Tab(GrabberTab));
                // Right after opening, the camera is grabbing, so Close and Stop are live while
                // Open and Start are not.
                Assert.True(h.F<Button>("bnClose").Enabled && h.F<Button>("btnStop").Enabled);
                Assert.False(h.F<Button>("bnOpen").Enabled || h.F<Button>("btnStart").Enabled);
            });
        }

        [Fact]
        public void A3_CloseButtonClosesTheCameraAndItsTabs()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                h.Click("bnClose");
                Assert.False(h.Tool.bIsOpened);
                Assert.Equal(0, Sharers(GigE));
                Assert.Null(h.Tab(CameraTab));
                Assert.True(h.F<Button>("bnOpen").Enabled && h.F<ComboBox>("cbDeviceList").Enabled);
                Assert.False(h.F<Button>("bnClose").Enabled);
                // Closing must show no message.
                Assert.Empty(h.Boxes);

                // Close while live preview runs: grabbing stops once the loop has ended, then the camera closes.
                h.Open(GigE);
                h.F<CheckBox>("checkBoxLivePreview").Checked = true;
                Pump(100);
                h.Click("bnClose");
                // The close finishes only after the preview loop ends, so the test polls instead
                // of asserting straight after the click.
                WaitFor(() => !h.Tool.bIsOpened);
                // Lets pending work settle before checking that no message appeared and that every
                // grab button is disabled.
                Pump(100);
                Assert.Empty(h.Boxes);
                Assert.False(h.F<Button>("bnClose").Enabled || h.F<Button>("btnStart").Enabled || h.F<Button>("btnStop").Enabled);
            });
        }

        [Fact]
        public void A4_RunButtonPublishesTheDecodedFrame()
        {
            Ui.Run(h =>
            {
                h.Open(Cxp); // HB-compressed Mono8 frames
                h.RunButton();
                Assert.Equal("Accept: ", h.Status);
                var image = Assert.IsType<CogImage8Grey>(h.Tool.OutputImage);
                Assert.Equal(h.Tool.ImageWidth, image.Width);
                Assert.Equal(h.Tool.ImageHeight, image.Height);
                // Each right-hand and each lower neighbour is one more than px[0], and the byte
                // cast wraps, so px[0] = 255 expects 0. Index image.Width is the first pixel of
                // the second row in this buffer.
                byte[] px = image.GetPixels(); // (x + y + frame) mod 256
                Assert.Equal((byte)(px[0] + 1), px[1]);
                Assert.Equal((byte)(px[0] + 1), px[image.Width]);
                // The run record holds exactly one sub-record, keyed OutputImage.
                Assert.Equal("OutputImage", h.Tool.LastRunRecord.SubRecords.Single().RecordKey);
                Assert.NotNull(h.F<PictureBox>("mCogRecordsDisplay").Image);
            });
        }

        [Fact]
        public void A5_ExposureAndGainAreWrittenOnTheNextRun()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                IParameters p = h.Tool.Parameters;
                h.ClickRadio("radioButtonExposureManul");
                h.Enter("tbExposure", "5000");
                h.Enter("textBoxGain", "3.5");
                h.RunButton();
                Assert.Equal("Accept: ", h.Status);
                Assert.Equal(0u, Enum(p, "ExposureAuto"));
                Assert.Equal(5000f, Float(p, "ExposureTime"));
                Assert.Equal(3.5f, Float(p, "Gain"));
                h.ClickRadio("radioButtonExposureAuto");
                Assert.False(h.F<TextBox>("tbExposure").Enabled);
                h.RunButton();
                Assert.Equal(2u, Enum(p, "ExposureAuto"));

                h.Click("bnClose");
                h.Open(Usb); // gain through PreampGain
                Assert.True(h.Tool.IsPreamGain());
                h.Enter("textBoxGain", "4");
                Assert.Equal(4u, h.Tool.PreampGain);
                h.RunButton();
                Assert.Equal("Accept: ", h.Status);
                Assert.Equal(4u, Enum(h.Tool.Parameters, "PreampGain"));
                Assert.Empty(h.Boxes);
                // A fractional value is refused: the box shows one "Input error" and PreampGain
                // stays at 4.
                h.Enter("textBoxGain", "2.5"); // PreampGain takes whole numbers
                Assert.Equal(new[] { "Input error" }, h.Boxes);
                Assert.Equal(4u, h.Tool.PreampGain);
            });
        }

        [Fact]
        public void A6_RegionBoxesAreWrittenOnTheNextRun()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                // Region boxes are locked while grabbing, so grabbing must stop before they can be
                // edited.
                Assert.False(h.F<TextBox>("tbWidth").Enabled); // not while grabbing
                h.Click("btnStop");
                h.Enter("tbWidth", "640");
                h.Enter("tbHeight", "480");
                h.Enter("tbOffsetX", "320");
                h.Enter("tbOffsetY", "240");
                h.RunButton();
                Assert.Equal("Accept: ", h.Status);
                var image = (CogImage8Grey)h.Tool.OutputImage;
                Assert.Equal(new[] { 640, 480 }, new[] { image.Width, image.Height });
                // After the restart the frame counter starts again, so pixel 0 is (320 + 240) mod
                // 256 = 560 - 512 = 48.
                Assert.Equal((320 + 240) % 256, image.GetPixels()[0]); // first frame after the restart
                Assert.Equal(320, Int(h.Tool.Parameters, "OffsetX").nCurValue);
                // The run has to restart grabbing and lock the transport-layer parameters again.
                Assert.True(h.Tool.IsGrabbing);
                Assert.Equal(1, Int(h.Tool.Parameters, "TLParamsLocked").nCurValue);
            });
        }

        [Fact]
        public void A7_TimeoutAndCopyTwice()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                h.F<TextBox>("textBoxTimeout").Text = "1500";
                // Timeout follows the text box as it changes, without a run.
                Assert.Equal(1500, h.Tool.Timeout);
                h.F<CheckBox>("chkCopyTwice").Checked = true;
                Assert.True(h.Tool.CopyTwice);
                h.RunButton();
                object input = h.Tool.CurrentRecord.SubRecords.Single().Content;
                // With CopyTwice the output is a separate object that holds the same pixels as the
                // record's input image.
                Assert.NotSame(input, h.Tool.OutputImage);
                Assert.Equal(((CogImage8Grey)input).GetPixels(), ((CogImage8Grey)h.Tool.OutputImage).GetPixels());
                h.F<CheckBox>("chkCopyTwice").Checked = false;
                h.RunButton();
                // Without CopyTwice the record's content and the output are the same object.
                Assert.Same(h.Tool.CurrentRecord.SubRecords.Single().Content, h.Tool.OutputImage);
                Assert.Empty(h.Boxes);
                // Text that is not a number gives one "Input error" and leaves the earlier 1500 in
                // place.
                h.F<TextBox>("textBoxTimeout").Text = "x";
                Assert.Equal(new[] { "Input error" }, h.Boxes);
                Assert.Equal(1500, h.Tool.Timeout);
            });
        }

        [Fact]
        public void A8_TriggerSettingsAndSoftwareTrigger()
        {
            Ui.Run(h =>
            {
                h.Open(Xof);
                IParameters p = h.Tool.Parameters;
                // The trigger source combo is locked while the trigger is off.
                Assert.False(h.F<ComboBox>("cbTriggerSource").Enabled);
                h.ClickRadio("radioButtonTriggerOn");
                Assert.Equal(1u, Enum(p, "TriggerMode"));
                h.Choose("cbTriggerSource", "Software");
                // The device stores these choices as the enum numbers the test expects, not as the
                // text picked.
                Assert.Equal(7u, Enum(p, "TriggerSource"));
                h.Choose("cbTriggerActivation", "FallingEdge");
                Assert.Equal(1u, Enum(p, "TriggerActivation"));
                h.Choose("cbTriggerActivation", "AnyEdge"); // third entry, value 4
                Assert.Equal(4u, Enum(p, "TriggerActivation"));
                Assert.True(h.F<Button>("btnTiggerSoftware").Enabled);

                // A run waits for the frame the software trigger button makes.
                h.Tool.Timeout = 3000;
                // Run blocks until a frame arrives or Timeout (3000 ms) passes, so it runs on a
                // worker thread. That leaves this thread free to pump and to keep pressing the
                // software trigger until the run completes.
                Task run = Task.Run(() => h.Tool.Run());
                while (!run.IsCompleted) { Pump(30); h.F<Button>("btnTiggerSoftware").PerformClick(); }
                Assert.Equal(CogToolResultConstants.Accept, h.Tool.RunStatus.Result);

                // Turning the trigger off has to clear TriggerMode and disable the software
                // trigger button.
                h.ClickRadio("radioButtonTriggerOff");
                Assert.Equal(0u, Enum(p, "TriggerMode"));
                Assert.False(h.F<Button>("btnTiggerSoftware").Enabled);
                Assert.Empty(h.Boxes);
            });
        }

        [Fact]
        public void A9_StartStopAndLivePreview()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                IParameters p = h.Tool.Parameters;
                h.Click("btnStop");
                Assert.False(h.Tool.IsGrabbing);
                Assert.Equal(0, Int(p, "TLParamsLocked").nCurValue);
                // Live preview can be ticked only while grabbing.
                Assert.False(h.F<CheckBox>("checkBoxLivePreview").Enabled);
                h.Click("btnStart");
                Assert.True(h.Tool.IsGrabbing);
                Assert.Equal(1, Int(p, "TLParamsLocked").nCurValue);

                // Runs after the untick is queued; posted work piling up in front of it passes this by far.
                const int Bound = 50;
                int runs = 0, queuedAt = -1, frames = 0, lastShown = -1;
                var live = h.F<CheckBox>("checkBoxLivePreview");
                var display = h.F<PictureBox>("mCogRecordsDisplay");
                // Counts distinct frames shown: the frame pattern changes pixel (0,0) between
                // frames, so a new red value means a new frame. The counters are shared with the
                // Ran handler and go through Interlocked and Volatile.
                display.Paint += (s, e) =>
                {
                    int v = display.Image == null ? -1 : ((System.Drawing.Bitmap)display.Image).GetPixel(0, 0).R;
                    if (v >= 0 && v != lastShown) { lastShown = v; Interlocked.Increment(ref frames); }
                };
                h.Tool.Ran += (s, e) =>
                {
                    int n = Interlocked.Increment(ref runs);
                    // The untick is queued once, either after two frames were shown or at run 50.
                    // If frames passes 1 at run 7, queuedAt = 7.
                    if (queuedAt < 0 && (Volatile.Read(ref frames) > 1 || n == Bound))
                    {
                        queuedAt = n;
                        live.BeginInvoke((MethodInvoker)(() => live.Checked = false));
                    }
                    else if (queuedAt >= 0 && n == queuedAt + Bound) // past the bound: end the preview so that the test can fail
                    {
                        typeof(MvVPCameraToolEditV2).GetField("bIsContinue", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(h.Editor, false);
                    }
                };
                Assert.True(live.Enabled);
                live.Checked = true;
                // The preview counts as finished only when the box is unticked and the editor's
                // private task field is back to null, within 10 s.
                WaitFor(() => !live.Checked && h.F<Task>("task") == null, 10000);
                Assert.True(frames > 1, "the display showed " + frames + " frame(s)");
                Assert.True(runs - queuedAt < Bound, "the untick took " + (runs - queuedAt) + " runs");
                // Once the preview has stopped, 200 ms of pumping must bring no further runs.
                int after = runs;
                Pump(200);
                Assert.Equal(after, runs);
                Assert.Equal(CogToolResultConstants.Accept, h.Tool.RunStatus.Result);
                Assert.Empty(h.Boxes);
            });
        }

        [Fact]
        public void A10_CustomParameterTabsAddEditWriteAndDelete()
        {
            Ui.Run(h =>
            {
                // The GenTL GigE device has a frame grabber, so both custom tabs exist.
                h.Open(GenTLGigE);
                ParamsPage cam = new ParamsPage(h, CameraTab), card = new ParamsPage(h, GrabberTab);
                // A node that the settings page manages is refused with the exact message asserted
                // below.
                cam.Add("Width"); // set on the settings page, refused here
                Assert.Equal(new[] { "Unsupport node, config the node in 'settings' page" }, h.Boxes);
                string[] offered = cam.Add("GevSCPSPacketSize");
                // NodesChanged was raised with the new node; Saved holds the names as they were at
                // that moment.
                Assert.Equal("GevSCPSPacketSize", cam.Saved);
                // The dialog lists command nodes such as TriggerSoftware, but EventNotification is
                // not offered.
                Assert.Contains("TriggerSoftware", offered);
                Assert.DoesNotContain("EventNotification", offered);
                card.Add("StreamBufferCount");
                cam.Row(0).Text = "3000";
                card.Row(0).Text = "16";
                NodeInfo node = h.Tool.CameraCustomProperties.Single();
                Assert.Equal(new[] { "GevSCPSPacketSize", "IFT_IInteger", "3000" }, new[] { node.NodeName, node.NodeType.ToString(), node.NodeValue });
                Assert.Equal("16", h.Tool.FrameGrabberCustomProperties.Single().NodeValue);

                // The run writes both custom values, one to the camera and one to the card.
                h.RunButton();
                Assert.Equal("Accept: ", h.Status);
                Assert.Equal(3000, Int(h.Tool.Parameters, "GevSCPSPacketSize").nCurValue);
                Assert.Equal(16, Int(h.Tool.FrameGrabber.Parameters, "StreamBufferCount").nCurValue);

                // Deleting the only camera row raises NodesChanged with an empty list and leaves
                // the card's node alone.
                cam.Delete(0);
                Assert.Equal("", cam.Saved);
                Assert.Empty(h.Tool.CameraCustomProperties);
                Assert.Single(h.Tool.FrameGrabberCustomProperties);

                // A saved node this camera lacks gets no row, and each row still edits its own node.
                h.F<TabControl>("tabControl").SelectedIndex = 0;
                h.Click("bnClose");
                // Clears earlier messages so later tests of h.Boxes see only what happens next.
                h.Boxes.Clear();
                h.Tool.CameraCustomProperties.Add(new NodeInfo { NodeName = "NoSuchNode", NodeType = MyCamera.MV_XML_InterfaceType.IFT_IInteger, NodeValue = "1" });
                h.Tool.CameraCustomProperties.Add(new NodeInfo { NodeName = "GevSCPSPacketSize", NodeType = MyCamera.MV_XML_InterfaceType.IFT_IInteger, NodeValue = "3000" });
                h.Open(GenTLGigE);
                new ParamsPage(h, CameraTab).Row(0).Text = "2000";
                // The node the camera lacks is dropped from the list, and row 0 edits
                // GevSCPSPacketSize, so only one entry remains.
                Assert.Equal("GevSCPSPacketSize=2000", string.Join(",", h.Tool.CameraCustomProperties.Select(n => n.NodeName + "=" + n.NodeValue)));
            });
        }

        [Fact]
        public void A11_ScriptAccess()
        {
            Ui.Run(h =>
            {
                // Uses the tool's public calls only, with no editor clicks, as a script would.
                Tool t = h.Tool;
                var list = new MyCamera.MV_CC_DEVICE_INFO_LIST();
                t.EnumDeivce(ref list);
                Ok(t.OpenDevice(GenTLGigE));
                Assert.Equal(GenTLGigE, t.CameraSn);
                Assert.False(t.IsPreamGain());
                t.CameraName = "Line 2";
                Assert.Equal("Line 2", t.CameraName);
                // Restores the empty name after checking that the setter round-trips.
                t.CameraName = "";

                // Every feature of the camera and of its card, through its type's call.
                foreach (IParameters p in new[] { t.Parameters, t.FrameGrabber.Parameters })
                {
                    var root = new MyCamera.MV_XML_NODE_FEATURE();
                    Ok(p.GetRootNode(ref root));
                    // The root of the camera and of the card must each give more than five leaf
                    // features.
                    Assert.True(Features(p, root) > 5);
                }
                IParameters c = t.Parameters, g = t.FrameGrabber.Parameters;
                Ok(c.SetIntValue("GevSCPSPacketSize", 2000));
                Assert.Equal(2000, Int(c, "GevSCPSPacketSize").nCurValue);
                Ok(c.SetEnumValueByString("TriggerActivation", "FallingEdge"));
                var entry = new MyCamera.MVCC_ENUMENTRY { nValue = Enum(c, "TriggerActivation") };
                Ok(c.GetEnumEntrySymbolic("TriggerActivation", ref entry));
                // chSymbolic is a fixed-size byte buffer padded with zeros, so the check needs the
                // name followed by a terminator.
                Assert.StartsWith("FallingEdge\0", System.Text.Encoding.ASCII.GetString(entry.chSymbolic));
                // Puts TriggerActivation back after the symbolic check.
                Ok(c.SetEnumValue("TriggerActivation", 0));
                Ok(c.SetFloatValue("Gain", 2f));
                Assert.Equal(2f, Float(c, "Gain"));
                Ok(c.SetCommandValue("TriggerSoftware"));
                bool on = false;
                // The single | makes both calls run, and ORing the two codes gives zero only when
                // both are zero.
                Ok(g.SetBoolValue("StatisticsEnable", true) | g.GetBoolValue("StatisticsEnable", ref on));
                Assert.True(on);
                Ok(g.SetStringValue("UserDefinedName", "card"));
                Assert.Equal("card", Str(g, "UserDefinedName"));

                // Grabbing must stop before Prepare, because TLParamsLocked has to be 0 to change
                // PixelFormat.
                Ok(t.StopGrabbing());
                Assert.Equal(0, Int(c, "TLParamsLocked").nCurValue);
                t.CameraCustomProperties.Add(new NodeInfo { NodeName = "PixelFormat", NodeType = MyCamera.MV_XML_InterfaceType.IFT_IEnumeration, NodeValue = "Mono12" });
                // Prepare writes the custom properties to the device, so the enum string Mono12
                // shows up as the Mono12 pixel type.
                Ok(t.Prepare());
                Assert.Equal((uint)MvGvspPixelType.PixelType_Gvsp_Mono12, Enum(c, "PixelFormat"));
                // Returns to Mono8 and restarts grabbing so the camera ends in its normal grabbing
                // state.
                Ok(c.SetEnumValueByString("PixelFormat", "Mono8"));
                Ok(t.StartGrabbing());
                Assert.Equal(1, Int(c, "TLParamsLocked").nCurValue);
                Ok(t.ClearImageBuffer());
            });
        }

        /// <summary>Walks the tree below node, reading each feature through its type's call.</summary>
        static int Features(IParameters p, MyCamera.MV_XML_NODE_FEATURE node)
        {
            // Reads one level of children. Categories are walked recursively but not counted
            // themselves, so a root with one category holding three integers and a float gives 4.
            var children = new MyCamera.MV_XML_NODES_LIST();
            Ok(p.GetChildren(ref node, ref children));
            int count = 0;
            // stNodes is a fixed array, so only the first nNodeNum entries are valid.
            foreach (MyCamera.MV_XML_NODE_FEATURE child in children.stNodes.Take((int)children.nNodeNum))
            {
                var type = MyCamera.MV_XML_InterfaceType.IFT_IValue;
                var access = MyCamera.MV_XML_AccessMode.AM_NI;
                // The single | makes both calls run before their combined code is checked.
                Ok(p.GetNodeInterfaceType(child.strName, ref type) | p.GetNodeAccessMode(child.strName, ref access));
                var n = child;
                string name = child.strName;
                switch (type)
                {
                    // `continue` skips count++ and the name check, because the category's leaves
                    // were already counted by the recursion.
                    case MyCamera.MV_XML_InterfaceType.IFT_ICategory: count += Features(p, child); continue;
                    // Each leaf type is read with its own feature struct, and the name that comes
                    // back must match the child's. Types the switch lacks keep child.strName and
                    // are still counted.
                    case MyCamera.MV_XML_InterfaceType.IFT_IInteger: var i = new MyCamera.MV_XML_FEATURE_Integer(); p.GetNodeFeature(ref n, ref i); name = i.strName; break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IFloat: var f = new MyCamera.MV_XML_FEATURE_Float(); p.GetNodeFeature(ref n, ref f); name = f.strName; break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IString: var s = new MyCamera.MV_XML_FEATURE_String(); p.GetNodeFeature(ref n, ref s); name = s.strName; break;
                    case MyCamera.MV_XML_InterfaceType.IFT_IEnumeration: var e = new MyCamera.MV_XML_FEATURE_Enumeration(); p.GetNodeFeature(ref n, ref e); name = e.strName; break;
                    case MyCamera.MV_XML_InterfaceType.IFT_ICommand: var c = new MyCamera.MV_XML_FEATURE_Command(); p.GetNodeFeature(ref n, ref c); name = c.strName; break;
                }
                Assert.Equal(child.strName, name);
                count++;
            }
            return count;
        }

        [Fact]
        public void A12_CloneKeepsTheSettingsAndSharesTheCamera()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                h.Tool.Timeout = 700;
                h.Tool.CameraCustomProperties.Add(new NodeInfo { NodeName = "DeviceUserID", NodeType = MyCamera.MV_XML_InterfaceType.IFT_IString, NodeValue = "Line9" });
                h.RunButton();
                var copy = h.Extra((Tool)((ICloneable)h.Tool).Clone());
                Assert.Equal(((CogImage8Grey)h.Tool.OutputImage).GetPixels(), ((CogImage8Grey)copy.OutputImage).GetPixels());
                Assert.Equal(GigE, copy.CameraSn);
                Assert.Equal(700, copy.Timeout);
                Assert.True(copy.bIsOpened);
                // The clone opens the same camera again, so two holders share GigE.
                Assert.Equal(2, Sharers(GigE));
                Run(copy, CogToolResultConstants.Accept);

                // The copy's settings are its own: disposing it leaves the original's.
                copy.Dispose();
                Assert.Equal("Line9", h.Tool.CameraCustomProperties.Single().NodeValue);
                IParameters p = h.Tool.Parameters;
                // Blanks DeviceUserID on the device so that only the next run can set it back to
                // Line9 from the custom node.
                Ok(p.SetStringValue("DeviceUserID", ""));
                h.RunButton();
                Assert.Equal("Accept: ", h.Status);
                Assert.Equal("Line9", Str(p, "DeviceUserID"));
                // Leaves DeviceUserID blank again after the check.
                Ok(p.SetStringValue("DeviceUserID", ""));
            });
        }

        [Fact]
        public void A7_OutputFormatComboSetsTheFormatAndTheImageKind()
        {
            Ui.Run(h =>
            {
                h.Open(Xof); // Bayer
                h.Choose("comboBoxOutputFormat", "CogImage8Grey");
                // Picking a combo entry sets OutputPixelFormat straight away; Automatic maps to
                // Unknown.
                Assert.Equal(CogImagePixelFormatConstants.Grey, h.Tool.OutputPixelFormat);
                h.RunButton();
                Assert.IsType<CogImage8Grey>(h.Tool.OutputImage);
                h.Choose("comboBoxOutputFormat", "CogImage24PlanarColor");
                Assert.Equal(CogImagePixelFormatConstants.PlanarRGB8, h.Tool.OutputPixelFormat);
                h.RunButton();
                Assert.IsType<CogImage24PlanarColor>(h.Tool.OutputImage);
                h.Choose("comboBoxOutputFormat", "Automatic");
                Assert.Equal(CogImagePixelFormatConstants.Unknown, h.Tool.OutputPixelFormat);

                // An RGB8 frame comes out as the camera sent it: R = x + n, G = y + n, B = x + y + n.
                IParameters p = h.Tool.Parameters;
                // The single | runs stop, format change and restart in turn, and the result is
                // nonzero if any one fails.
                Ok(h.Tool.StopGrabbing() | p.SetEnumValueByString("PixelFormat", "RGB8Packed") | h.Tool.StartGrabbing());
                h.RunButton();
                var colour = Assert.IsType<CogImage24PlanarColor>(h.Tool.OutputImage);
                byte[] bgr = colour.GetPixels(), expected = new byte[bgr.Length];
                // n is taken from bgr[2], the red byte of pixel (0,0), which is 0 + n.
                for (int y = 0, i = 0, n = bgr[2]; y < colour.Height; y++)
                    for (int x = 0; x < colour.Width; x++, i += 3)
                    {
                        // Bytes are compared as blue, green, red for each pixel, wrapping at 256.
                        // With n = 10, pixel x = 2, y = 1 expects 13, 11, 12.
                        expected[i] = (byte)(x + y + n); expected[i + 1] = (byte)(y + n); expected[i + 2] = (byte)(x + n);
                    }
                Assert.Equal(expected, bgr);
                // Puts the XoF camera back to its Bayer format.
                Ok(h.Tool.StopGrabbing() | p.SetEnumValueByString("PixelFormat", "BayerBG8") | h.Tool.StartGrabbing());
                Assert.Empty(h.Boxes);
            });
        }
    }

    /// <summary>A camera or frame-grabber parameter tab, driven through its buttons.</summary>
    sealed class ParamsPage
    {
        /// <summary>
        /// The host that supplies the tab control, the click helper and the dialog hook.
        /// </summary>
        readonly Host h;
        /// <summary>
        /// The tab this wrapper drives, found by its title.
        /// </summary>
        readonly TabPage page;

        /// <summary>
        /// Fails at once if no tab has this title. It then subscribes to the page's NodesChanged
        /// event by reflection.
        /// </summary>
        public ParamsPage(Host host, string text)
        {
            h = host;
            page = h.Tab(text);
            Assert.NotNull(page);
            EventInfo changed = page.GetType().GetEvent("NodesChanged");
            // Reads the page's NodeInfos when the event is raised, not when the wrapper is built,
            // so Saved holds the state at that moment.
            Action save = () => Saved = string.Join(",", ((System.Collections.Generic.List<NodeInfo>)page.GetType().GetProperty("NodeInfos").GetValue(page)).Select(n => n.NodeName));
            // Binds the Action's Invoke to the event's delegate type, which works only if that
            // type takes no arguments and returns void.
            changed.AddEventHandler(page, Delegate.CreateDelegate(changed.EventHandlerType, save, "Invoke"));
        }

        /// <summary>What an owner that saves on NodesChanged saves: the page's nodes as it is raised.</summary>
        public string Saved;

        /// <summary>
        /// The page's private list view, which holds one editor control for each node.
        /// </summary>
        ListView List { get { return (ListView)Host.Get(page, "listView"); } }

        /// <summary>
        /// Row i is the i-th control hosted in the list view, the box whose Text edits node i.
        /// </summary>
        public Control Row(int i) { return List.Controls[i]; }

        /// <summary>Clicks AddNode and picks node in the dialog; returns the nodes it offered.</summary>
        public string[] Add(string node)
        {
            // Stays null until the dialog callback runs; the wait below polls for that.
            string[] offered = null;
            // Selects the tab first so the clicks act on a visible page.
            h.F<TabControl>("tabControl").SelectedTab = page;
            // Runs when the node dialog opens: it records every name in the catalog tree, sets the
            // dialog's public SelectedNodeName and closes it.
            h.OnDialog = f =>
            {
                var tree = (TreeView)Host.Get(f, "treeViewParamCatalog");
                offered = Names(tree.Nodes).ToArray();
                f.GetType().GetField("SelectedNodeName").SetValue(f, node);
                f.Close();
            };
            h.Click((Button)Host.Get(page, "addButton"));
            Host.WaitFor(() => offered != null);
            // Clears the hook so later dialogs are not answered automatically.
            h.OnDialog = null;
            return offered;
        }

        public void Delete(int i)
        {
            // Selects the tab and the row, then clicks delete, which acts on the selected item.
            h.F<TabControl>("tabControl").SelectedTab = page;
            List.Items[i].Selected = true;
            h.Click((Button)Host.Get(page, "deleteButton"));
        }

        /// <summary>
        /// Yields names depth-first, each parent before its children, so category names appear in
        /// the offered list too.
        /// </summary>
        static System.Collections.Generic.IEnumerable<string> Names(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n.Text;
                foreach (string s in Names(n.Nodes)) yield return s;
            }
        }
    }
}

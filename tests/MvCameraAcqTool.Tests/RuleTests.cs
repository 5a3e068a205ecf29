/*
 * Checks the acquisition tool's run rules and error paths, both through the editor and by running
 * the tool directly. The rules covered are: rejecting when no camera is open, warning on a trigger
 * timeout, and rejecting with the camera's message when a setting fails. They also cover
 * restarting the grab only for region changes, writing custom properties only when they differ,
 * sharing one camera among tools, showing a frame grabber tab for GenTL cameras, and reopening a
 * saved open camera on load. Each test runs inside Ui.Run, opens a camera by one of the serials
 * from JobTests, and then checks either the editor status text or the tool's RunStatus.
 */
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Cognex.VisionPro;
using MvCamCtrl.NET;
using Xunit;
using static MvCameraAcqTool.Tests.Host;
using static MvCameraAcqTool.Tests.JobTests;
using Tool = MvCameraAcqTool.MvCameraAcqTool;

namespace MvCameraAcqTool.Tests
{
    /// <summary>The rules and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void Reject_WhenNoCameraIsOpen()
        {
            Ui.Run(h =>
            {
                h.RunButton(); // never opened
                Assert.Equal("Reject: camera is not opened", h.Status);
                h.Open(GigE);
                h.Click("bnClose");
                h.RunButton();
                Assert.Equal("Reject: camera is not opened", h.Status);

                // Saved as open on a camera that is not there: loads closed.
                var gone = h.Extra(new Tool { CameraSn = "ZZ0000" });
                // Reflection marks a tool with an unknown serial as open, so the saved file claims
                // an open camera; on load the reopen fails, and the tool must come back closed and
                // reject runs.
                typeof(Tool).GetField("_bIsOpened", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gone, true);
                Tool loaded = h.Extra(Load<Tool>(Save(gone)));
                Assert.False(loaded.bIsOpened);
                Run(loaded, CogToolResultConstants.Reject);
                Assert.Equal("camera is not opened", loaded.RunStatus.Message);
            });
        }

        [Fact]
        public void Warning_OnTimeoutWithTheTriggerOn()
        {
            Ui.Run(h =>
            {
                h.Open(Xof);
                h.ClickRadio("radioButtonTriggerOn");
                h.F<TextBox>("textBoxTimeout").Text = "100";
                h.RunButton();
                Assert.Equal("Warning: Get Image error. nRet:80000007", h.Status); // MV_E_NODATA
                // With a 100 ms timeout, a processing time of at least 90 shows the run really
                // waited for the frame before warning, allowing 10 ms of slack.
                Assert.True(h.Tool.RunStatus.ProcessingTime >= 90);
            });
        }

        [Fact]
        public void FailedSetting_RejectsWithItsMessage()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                h.ClickRadio("radioButtonExposureManul");
                h.Enter("tbExposure", "5");
                h.RunButton();
                // Each refused write names the parameter, the value and the camera's result code,
                // and it stops the run with a reject.
                Assert.Equal("Reject: Set ExposureTime to 5, result 80000005", h.Status);
                h.Enter("tbExposure", "1000");
                h.Enter("textBoxGain", "50");
                h.RunButton();
                Assert.Equal("Reject: Set Gain to 50, result 80000005", h.Status);
                h.Enter("textBoxGain", "1");
                h.Click("btnStop");
                // The width is changed only after the grab is stopped, so the failed write happens
                // on a stopped camera.
                h.Enter("tbWidth", "2000"); // wider than the sensor
                h.RunButton();
                Assert.Equal("Reject: Set Width to 2000, result 80000005", h.Status);
                // Even after the width write fails, the tool starts grabbing again and locks the
                // transport-layer parameters (TLParamsLocked back to 1).
                Assert.True(h.Tool.IsGrabbing); // restarted all the same
                Assert.Equal(1, Int(h.Tool.Parameters, "TLParamsLocked").nCurValue);
                Assert.Empty(h.Boxes);
            });
        }

        [Fact]
        public void RegionChange_StopsAndRestartsTheGrabOnlyWhenNeeded()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                Tool t = h.Tool;
                Run(t, CogToolResultConstants.Accept);
                int first = FirstPixel(t);
                Run(t, CogToolResultConstants.Accept);
                // Within one grab the first pixel of each frame rises by one per frame and wraps
                // at 256, so for example 255 is followed by 0.
                Assert.Equal((first + 1) % 256, FirstPixel(t)); // same grab: the frame number goes on

                t.ImageWidth = 1000;
                t.OffsetX = 200;
                Run(t, CogToolResultConstants.Accept);
                Assert.Equal(1000, t.OutputImage.Width);
                // A width or offset change restarts the grab, so the frame count starts again at
                // 0, and the first pixel of the new frame equals the x offset, 200.
                Assert.Equal(200, FirstPixel(t)); // frame 0 of a new grab, at x = 200
                Assert.True(t.IsGrabbing);
                Assert.Equal(1, Int(t.Parameters, "TLParamsLocked").nCurValue);

                t.ImageWidth = 1280; // needs OffsetX 0 written first
                t.OffsetX = 0;
                Run(t, CogToolResultConstants.Accept);
                Assert.Equal(1280, t.OutputImage.Width);
            });
        }

        /// <summary>
        /// The output image is cast to CogImage8Grey, and the value returned is the byte at index
        /// 0, the top-left pixel.
        /// </summary>
        static int FirstPixel(Tool t) { return ((CogImage8Grey)t.OutputImage).GetPixels()[0]; }

        [Fact]
        public void CustomProperties_AreWrittenOnlyWhenTheyDiffer()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                Tool t = h.Tool;
                // Auto exposure makes ExposureTime read-only, so this run can only be accepted if
                // the tool skips writing a value the camera already has.
                t.AutoExposure = true; // ExposureTime turns read-only: a write would fail
                Run(t, CogToolResultConstants.Accept);
                float now = Float(t.Parameters, "ExposureTime");
                // The "R" format prints the float so that it parses back to exactly the same
                // value, so the tool sees no difference and writes nothing.
                var node = new NodeInfo { NodeName = "ExposureTime", NodeType = MyCamera.MV_XML_InterfaceType.IFT_IFloat, NodeValue = now.ToString("R", CultureInfo.CurrentCulture) };
                t.CameraCustomProperties.Add(node);
                Run(t, CogToolResultConstants.Accept);
                // Adding 100 makes the value differ, which forces a write; the read-only node
                // refuses it, and the run rejects with the node name, the value and the code.
                node.NodeValue = (now + 100).ToString(CultureInfo.CurrentCulture);
                Run(t, CogToolResultConstants.Reject);
                Assert.Equal("Set ExposureTime to " + node.NodeValue + " failed, 8000000D", t.RunStatus.Message);
            });
        }

        [Fact]
        public void CameraManager_SharesOneCameraAndClosesItWithTheLast()
        {
            Ui.Run(h =>
            {
                h.Open(GigE);
                Tool other = h.Extra(new Tool());
                Ok(other.OpenDevice(GigE));
                // Both tools opened on the same serial share one camera, so Sharers counts 2;
                // closing one tool only lowers the count, and the other keeps running.
                Assert.Equal(2, Sharers(GigE));
                Run(h.Tool, CogToolResultConstants.Accept);
                Run(other, CogToolResultConstants.Accept);
                h.Tool.CloseDevice();
                Assert.Equal(1, Sharers(GigE));
                Run(other, CogToolResultConstants.Accept);
                other.CloseDevice();
                Assert.Equal(0, Sharers(GigE));
            });
        }

        [Fact]
        public void GenTLCameras_GetTheirFrameGrabberTab()
        {
            Ui.Run(h =>
            {
                // Each pair is a serial and the InterfaceID expected on its card; null marks a
                // camera opened without a frame grabber, here GigE and USB.
                foreach (var c in new[] { new[] { GenTLGigE, "SimCard-GEV-0" }, new[] { CameraLink, "SimCard-CML-0" }, new[] { Cxp, "SimCard-CXP-0" }, new[] { Xof, "SimCard-XOF-0" }, new[] { GigE, null }, new[] { Usb, null } })
                {
                    h.Open(c[0]);
                    Assert.NotNull(h.Tab(CameraTab));
                    Assert.Equal(c[1] != null, h.Tab(GrabberTab) != null);
                    if (c[1] != null) Assert.Equal(c[1], Str(h.Tool.FrameGrabber.Parameters, "InterfaceID"));
                    else Assert.Null(h.Tool.FrameGrabber);
                    h.Click("bnClose");
                    Assert.Null(h.Tab(GrabberTab));
                }
                Assert.Empty(h.Boxes);
            });
        }

        [Fact]
        public void SavedToolWithAnOpenCamera_ReopensItWhenLoaded()
        {
            Ui.Run(h =>
            {
                h.Open(Usb);
                h.F<TextBox>("textBoxTimeout").Text = "777";
                // The tool is saved while it is open and has a timeout of 777, and only then
                // closed, so the file records both the open state and the timeout.
                byte[] file = Save(h.Tool);
                h.Click("bnClose");
                Assert.Equal(0, Sharers(Usb));
                Tool saved = h.Extra(Load<Tool>(file));
                // Loading alone opens the camera again, which is why Sharers goes back to 1 before
                // any run.
                Assert.Equal(1, Sharers(Usb));
                Assert.True(saved.bIsOpened);
                Assert.Equal(Usb, saved.CameraSn);
                Assert.Equal(777, saved.Timeout);
                Run(saved, CogToolResultConstants.Accept);

                // Pump lets the editor process its queued updates, so the device list, the Close
                // button and the tab reflect the loaded tool.
                h.Editor.Subject = saved; // as the host shows a loaded tool
                Host.Pump();
                Assert.EndsWith("(" + Usb + ")", h.F<ComboBox>("cbDeviceList").Text);
                Assert.True(h.F<Button>("bnClose").Enabled);
                Assert.NotNull(h.Tab(CameraTab));
            });
        }
    }
}

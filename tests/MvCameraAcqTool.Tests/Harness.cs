/*
 * Gives each xUnit test a Windows Forms host that it drives from code. Ui queues each test onto
 * one STA worker thread and waits for it with a timeout. Host builds a tool and its editor in a
 * shown form and runs a timer that clears away modal dialogs. It presses controls through
 * reflection and pumps the message loop after each action. Host.Dispose then stops live preview,
 * resets every tool that has a camera, and finally disposes the timer, the form and the tools, in
 * that order. Static helpers read device values, count tools sharing a camera in CameraManager,
 * and round-trip objects through BinaryFormatter.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using MvCamCtrl.NET;
using Xunit;
using Tool = MvCameraAcqTool.MvCameraAcqTool;

// The simulated cameras and CameraManager are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MvCameraAcqTool.Tests
{
    /// <summary>Runs each test on one STA thread that plays the host's UI thread.</summary>
    static class Ui
    {
        /// <summary>
        /// The queue the current UI thread consumes. It is null before the first test and after a
        /// hang, which makes the next Run call Start.
        /// </summary>
        static BlockingCollection<Action> work;
        /// <summary>
        /// Counts tests that timed out. Once it reaches 3, every later Run fails at once instead of
        /// queueing work.
        /// </summary>
        static int hung;

        /// <summary>A new UI thread, also after a test that timed out left the old one stuck.</summary>
        static void Start()
        {
            // The thread captures its own queue in a local, so a stuck thread stays bound to the
            // old queue after work is replaced.
            var queue = work = new BlockingCollection<Action>();
            // Background, so a thread still stuck in a hung test does not keep the test process
            // alive.
            var t = new Thread(() => { foreach (Action a in queue.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            // WinForms controls and modal dialogs need a single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        public static void Run(Action<Host> test)
        {
            Assert.True(hung < 3, "not run: 3 tests hung already");
            if (work == null) Start();
            Exception error = null;
            Host host = null;
            var done = new ManualResetEventSlim();
            // host is set inside the work item, so the timeout message can still read the Boxes of
            // a test that never returned.
            work.Add(() =>
            {
                // The using block disposes the host even when the test throws, and any exception
                // is carried back to the waiting thread.
                try { using (host = new Host()) test(host); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            // Waits at most 15000 ms for the work item to set done.
            if (!done.Wait(15000))
            {
                // CompleteAdding ends the old thread's loop if it ever unblocks, and clearing work
                // makes the next test start a fresh thread.
                work.CompleteAdding();
                work = null;
                hung++;
                Assert.Fail("the test did not finish within 15 s; message boxes: " + string.Join(" | ", host?.Boxes ?? new List<string>()));
            }
            // Rethrows on the calling thread and keeps the original stack trace, so xUnit reports
            // the real failure.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>
    /// The host example's part: a tool, its editor from the [Editor] attribute, Subject set, shown
    /// in a window. A timer closes any message box (its text goes to Boxes) and hands other modal
    /// dialogs to OnDialog, so nothing modal can block a test.
    /// </summary>
    sealed class Host : IDisposable
    {
        /// <summary>
        /// Reflection flags that reach private, protected and static members alike.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public readonly Form Form = new Form { Width = 1000, Height = 760 };
        public readonly Tool Tool = new Tool();
        public readonly MvVPCameraToolEditV2 Editor;
        public readonly List<string> Boxes = new List<string>();
        public Action<Form> OnDialog;
        readonly List<Tool> tools = new List<Tool>();
        /// <summary>
        /// A Forms timer ticks on the UI thread, also inside the message loop of a modal box, so it
        /// can close boxes the test is blocked on.
        /// </summary>
        readonly System.Windows.Forms.Timer watchdog = new System.Windows.Forms.Timer { Interval = 30 };

        public Host()
        {
            tools.Add(Tool);
            // The control the tool's [Editor] attribute names. TypeDescriptor.GetEditor itself would
            // hand every test the one instance it caches per type, disposed by the first test.
            var named = TypeDescriptor.GetAttributes(Tool).OfType<EditorAttribute>().Single(a => Type.GetType(a.EditorBaseTypeName) == typeof(Control));
            Editor = (MvVPCameraToolEditV2)Activator.CreateInstance(Type.GetType(named.EditorTypeName));
            Editor.Subject = Tool;
            Editor.Dock = DockStyle.Fill;
            Form.Controls.Add(Editor);
            // Showing the form and pumping once creates the handles and runs load handlers before
            // the test starts.
            Form.Show();
            watchdog.Tick += (s, e) =>
            {
                // The open forms are copied first because closing a form changes
                // Application.OpenForms while it is being enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
                {
                    // A form with a msgbox_text field counts as a message box. Its text is
                    // recorded and it is closed, and other dialogs go to OnDialog or are closed.
                    FieldInfo text = f.GetType().GetField("msgbox_text", Any);
                    if (text != null) { Boxes.Add((string)text.GetValue(f)); f.Close(); }
                    else if (OnDialog != null) OnDialog(f);
                    else f.Close();
                }
            };
            watchdog.Start();
            Pump();
        }

        /// <summary>Another tool that this host closes and disposes at the end.</summary>
        public Tool Extra(Tool t) { tools.Add(t); return t; }

        public void Dispose()
        {
            try
            {
                // If live preview is on, it is switched off and the editor's task field is awaited
                // until it is null, before any camera is reset.
                if (F<CheckBox>("checkBoxLivePreview").Checked)
                {
                    F<CheckBox>("checkBoxLivePreview").Checked = false;
                    WaitFor(() => F<object>("task") == null);
                }
                // Only tools whose camera field is set get their camera reset.
                foreach (Tool t in tools.Where(t => Get(t, "camera") != null)) ResetCamera(t);
            }
            finally
            {
                watchdog.Dispose();
                Form.Dispose();
                foreach (Tool t in tools) t.Dispose();
            }
        }

        /// <summary>Puts back what tests change on a camera: trigger, exposure mode, full region.</summary>
        static void ResetCamera(Tool t)
        {
            IParameters p = t.Parameters;
            t.StopGrabbing();
            p.SetEnumValue("TriggerMode", 0);
            p.SetEnumValue("ExposureAuto", 0);
            // The offsets are zeroed before Width and Height, so the maxima read next are taken
            // with both offsets at zero.
            p.SetIntValue("OffsetX", 0);
            p.SetIntValue("OffsetY", 0);
            p.SetIntValue("Width", Int(p, "Width").nMax);
            p.SetIntValue("Height", Int(p, "Height").nMax);
        }

        // ------------------------------------------------------------ reaching the editor

        public static object Get(object o, string field)
        {
            // The loop walks up the base types because GetField does not return private fields
            // declared on a base class.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Any | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, field);
        }

        public T F<T>(string field) { return (T)Get(Editor, field); }

        public static void Raise(Control c, string method, EventArgs e)
        {
            // Calls a protected Control.On… handler by name, for example OnKeyDown, to raise the
            // event as input would.
            typeof(Control).GetMethod(method, Any).Invoke(c, new object[] { e });
        }

        public void Click(string button) { Click(F<Button>(button)); }

        public void Click(Button b)
        {
            Assert.True(b.Enabled && b.CanSelect, b.Name + " can't be clicked");
            b.PerformClick();
            Pump();
        }

        public void ClickRadio(string name)
        {
            var r = F<RadioButton>(name);
            Assert.True(r.Enabled, name + " is disabled");
            r.PerformClick();
            // PerformClick raises Click only, so OnMouseClick is also raised for handlers that
            // listen to MouseClick.
            Raise(r, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
            Pump();
        }

        /// <summary>Types text into a box and presses Enter.</summary>
        public void Enter(string box, string text)
        {
            var tb = F<TextBox>(box);
            Assert.True(tb.Enabled, box + " is disabled");
            tb.Text = text;
            // Setting Text raises no key events, so an Enter KeyDown is raised to reach the box's
            // KeyDown handler.
            Raise(tb, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            Pump();
        }

        public void Choose(string combo, string item)
        {
            var cb = F<ComboBox>(combo);
            Assert.True(cb.Enabled, combo + " is disabled");
            // IndexOf compares with Equals, so item must match an entry's text exactly.
            int i = cb.Items.IndexOf(item);
            Assert.True(i >= 0, item + " is not in " + combo);
            cb.SelectedIndex = i;
            Pump();
        }

        /// <summary>The host's Run button.</summary>
        public void RunButton()
        {
            ToolBarButton run = F<ToolBarButton>("tbbRun");
            Assert.True(run.Enabled);
            // ToolBarButton has no PerformClick, so the toolbar's protected OnButtonClick is
            // invoked with the Run button.
            typeof(ToolBar).GetMethod("OnButtonClick", Any).Invoke(F<ToolBar>("tbrButtons"), new object[] { new ToolBarButtonClickEventArgs(run) });
            Pump();
        }

        public string Status { get { return F<StatusBarPanel>("sbpStatusCode").Text + ": " + F<StatusBarPanel>("sbpStatusMessage").Text; } }

        /// <summary>Enumerates, picks the camera by serial and opens it as a user would.</summary>
        public void Open(string serial)
        {
            // Enumerate is pressed only while its button is enabled.
            if (F<Button>("bnEnum").Enabled) Click("bnEnum");
            var list = F<ComboBox>("cbDeviceList");
            // Device entries end with the serial in parentheses, such as "…(123)". Single fails if
            // no entry matches, or more than one.
            Choose("cbDeviceList", list.Items.Cast<string>().Single(s => s.EndsWith("(" + serial + ")")));
            Click("bnOpen");
            Assert.Empty(Boxes);
            Assert.True(Tool.bIsOpened, serial + " did not open");
        }

        public TabPage Tab(string text) { return F<TabControl>("tabControl").TabPages.Cast<TabPage>().FirstOrDefault(p => p.Text == text); }

        // ------------------------------------------------------------ the message loop

        public static void Pump(int ms = 0)
        {
            var clock = Stopwatch.StartNew();
            // The do-while pumps and sleeps at least once even when ms is 0, and a last DoEvents
            // handles messages posted during the final sleep.
            do { Application.DoEvents(); Thread.Sleep(1); } while (clock.ElapsedMilliseconds < ms);
            Application.DoEvents();
        }

        public static void WaitFor(Func<bool> condition, int ms = 5000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is checked before each pump. With the default 5000 ms and
                // Pump(10), that allows roughly a few hundred rounds before the assertion fails.
                Assert.True(clock.ElapsedMilliseconds < ms, "timed out waiting");
                Pump(10);
            }
        }

        // ------------------------------------------------------------ the camera side

        // Device values, read through the tool's IParameters.
        public static void Ok(int result) { Assert.Equal(MyCamera.MV_OK, result); }
        /// <summary>
        /// Each reader asserts that the SDK call returned MV_OK before it returns the value.
        /// </summary>
        public static MyCamera.MVCC_INTVALUE_EX Int(IParameters p, string n) { var v = new MyCamera.MVCC_INTVALUE_EX(); Ok(p.GetIntValue(n, ref v)); return v; }
        public static uint Enum(IParameters p, string n) { var v = new MyCamera.MVCC_ENUMVALUE(); Ok(p.GetEnumValue(n, ref v)); return v.nCurValue; }
        public static float Float(IParameters p, string n) { var v = new MyCamera.MVCC_FLOATVALUE(); Ok(p.GetFloatValue(n, ref v)); return v.fCurValue; }
        public static string Str(IParameters p, string n) { var v = new MyCamera.MVCC_STRINGVALUE(); Ok(p.GetStringValue(n, ref v)); return v.chCurValue; }

        /// <summary>How many tools share the camera in CameraManager (0: not in its list).</summary>
        public static int Sharers(string serial)
        {
            // CameraManager is reached by name through its static s_CameraManager field, and its
            // cameraInfos list is scanned for the serial.
            Type m = typeof(Tool).Assembly.GetType("MvCameraAcqTool.CameraManager");
            object manager = m.GetField("s_CameraManager", Any).GetValue(null);
            foreach (object info in (IList)m.GetField("cameraInfos", Any).GetValue(manager))
            {
                var camera = (ICamera)Get(info, "cameraModule");
                // GetSerialNumber is static, so Invoke gets a null target.
                if ((string)m.GetMethod("GetSerialNumber").Invoke(null, new object[] { camera.GetDeviceInfo() }) == serial)
                    return (int)(uint)Get(info, "OpenCount");
            }
            return 0;
        }

        public static void Run(Tool t, Cognex.VisionPro.CogToolResultConstants expected)
        {
            t.Run();
            Assert.True(expected == t.RunStatus.Result, t.RunStatus.Result + ": " + t.RunStatus.Message);
        }

        public static byte[] Save(object o)
        {
            using (var s = new MemoryStream())
            {
                // Serialize writes the whole object graph reachable from o into the memory stream.
                new BinaryFormatter().Serialize(s, o);
                return s.ToArray();
            }
        }

        /// <summary>
        /// Casts the deserialized graph to T, which throws if the stored root object is of another
        /// type.
        /// </summary>
        public static T Load<T>(byte[] bytes) { return (T)new BinaryFormatter().Deserialize(new MemoryStream(bytes)); }
    }
}

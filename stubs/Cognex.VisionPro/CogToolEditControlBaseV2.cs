// Plain stand-in for the vision host's tool edit control base class and its records display. The
// host program itself is not rebuilt: this holds the toolbar, status bar, tab control and display
// that a tool's editor fills in, and follows its subject's events on the UI thread.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Cognex.VisionPro.Implementation;

namespace Cognex.VisionPro
{
    /// <summary>Shows the first image found in a record and its sub-records.</summary>
    public class CogRecordsDisplay : PictureBox
    {
        private ICogRecord record;

        public CogRecordsDisplay()
        {
            SizeMode = PictureBoxSizeMode.Zoom;
            BackColor = Color.Black;
        }

        public ICogRecord Record
        {
            get { return record; }
            set
            {
                record = value;
                ICogImage image = FindImage(value);
                Image old = Image;
                Image = image == null ? null : image.ToBitmap();
                old?.Dispose();
            }
        }

        private static ICogImage FindImage(ICogRecord r)
        {
            if (r == null) return null;
            if (r.Content is ICogImage image) return image;
            foreach (ICogRecord sub in r.SubRecords)
            {
                image = FindImage(sub);
                if (image != null) return image;
            }
            return null;
        }
    }

    /// <summary>
    /// Base of a tool's edit control: a toolbar whose Run button runs the subject, a status bar
    /// with the run's result, a settings tab for the derived editor and a display of the last run
    /// record. The subject's Changed, Running and Ran events may come from any thread: they are
    /// handled at once on the UI thread and posted to it (BeginInvoke) from any other thread, so
    /// the raising thread never waits for the UI. Events from another thread are merged (flags OR'd,
    /// the last in-use state and run kept) and handled once per turn of the message loop, so they
    /// cannot pile up in front of input and paint.
    /// </summary>
    public class CogToolEditControlBaseV2 : UserControl, ISupportInitialize
    {
        protected ToolBar tbrButtons;
        protected ToolBarButton tbbRun, tbbElectric, tbbLocalDisplay, tbbFloatingDisplay, tbbSep1,
            tbbOpen, tbbSave, tbbSaveAs, tbbReset, tbbSep2, tbbFloatingResults, tbbSep3, tbbToolTips, tbbHelp;
        protected ImageList imlButtons;
        protected StatusBar sbrStatus;
        protected StatusBarPanel sbpIcon, sbpStatusCode, sbpStatusMessage, sbpProcessingTime, sbpTotalTime;
        protected CogRecordsDisplay mCogRecordsDisplay;
        protected TabControl tabControl;
        protected TabPage tpgSettings;
        protected Label lblControlState;
        protected SplitContainer mainSplitContainer;
        protected ToolTip mToolTips;

        private readonly Thread uiThread = Thread.CurrentThread;
        private CogToolBase subject;
        private bool subjectInUse;
        private readonly object pendingLock = new object();
        private bool posted;
        private object pendingSender;
        private long? pendingFlags;
        private bool? pendingInUse;
        private CogRunStatus pendingStatus;
        private readonly System.Windows.Forms.Timer pacer = new System.Windows.Forms.Timer { Interval = 1 };

        /// <param name="floatingDisplay">Ignored: this stand-in has no floating display.</param>
        public CogToolEditControlBaseV2(bool floatingDisplay)
        {
            mToolTips = new ToolTip();
            imlButtons = new ImageList { ImageSize = new Size(16, 16) };

            tbbRun = new ToolBarButton { Text = "Run", ToolTipText = "Run the tool", ImageIndex = 10 };
            tbbElectric = new ToolBarButton { ToolTipText = "Electric", ImageIndex = 9 };
            tbbLocalDisplay = new ToolBarButton { ToolTipText = "Local display", ImageIndex = 8 };
            tbbFloatingDisplay = new ToolBarButton { ToolTipText = "Floating display", ImageIndex = 7 };
            tbbSep1 = new ToolBarButton { Style = ToolBarButtonStyle.Separator };
            tbbOpen = new ToolBarButton { ToolTipText = "Open", ImageIndex = 0 };
            tbbSave = new ToolBarButton { ToolTipText = "Save", ImageIndex = 1 };
            tbbSaveAs = new ToolBarButton { ToolTipText = "Save as", ImageIndex = 1 };
            tbbReset = new ToolBarButton { ToolTipText = "Reset", ImageIndex = 2 };
            tbbSep2 = new ToolBarButton { Style = ToolBarButtonStyle.Separator };
            tbbFloatingResults = new ToolBarButton { ToolTipText = "Floating results", ImageIndex = 6 };
            tbbSep3 = new ToolBarButton { Style = ToolBarButtonStyle.Separator };
            tbbToolTips = new ToolBarButton { ToolTipText = "Tool tips", ImageIndex = 4 };
            tbbHelp = new ToolBarButton { ToolTipText = "Help", ImageIndex = 3 };
            tbrButtons = new ToolBar
            {
                Name = "tbrButtons",
                Appearance = ToolBarAppearance.Flat,
                TextAlign = ToolBarTextAlign.Right,
                ImageList = imlButtons,
                ShowToolTips = true,
                Dock = DockStyle.Top,
            };
            tbrButtons.Buttons.AddRange(new[] { tbbRun, tbbElectric, tbbLocalDisplay, tbbFloatingDisplay, tbbSep1,
                tbbOpen, tbbSave, tbbSaveAs, tbbReset, tbbSep2, tbbFloatingResults, tbbSep3, tbbToolTips, tbbHelp });
            tbrButtons.ButtonClick += (s, e) => { if (e.Button == tbbRun) RunSubject(); };

            sbpIcon = new StatusBarPanel { Width = 24 };
            sbpStatusCode = new StatusBarPanel { AutoSize = StatusBarPanelAutoSize.Contents, MinWidth = 60 };
            sbpStatusMessage = new StatusBarPanel { AutoSize = StatusBarPanelAutoSize.Spring };
            sbpProcessingTime = new StatusBarPanel { AutoSize = StatusBarPanelAutoSize.Contents, MinWidth = 70 };
            sbpTotalTime = new StatusBarPanel { AutoSize = StatusBarPanelAutoSize.Contents, MinWidth = 70 };
            sbrStatus = new StatusBar { Name = "sbrStatus", ShowPanels = true, Dock = DockStyle.Bottom };
            sbrStatus.Panels.AddRange(new[] { sbpIcon, sbpStatusCode, sbpStatusMessage, sbpProcessingTime, sbpTotalTime });

            tpgSettings = new TabPage { Name = "tpgSettings", Text = "Settings", UseVisualStyleBackColor = true };
            tabControl = new TabControl { Name = "tabControl", Dock = DockStyle.Fill };
            tabControl.TabPages.Add(tpgSettings);
            lblControlState = new Label { Name = "lblControlState", Dock = DockStyle.Bottom, Height = 16 };
            mCogRecordsDisplay = new CogRecordsDisplay { Name = "mCogRecordsDisplay", Dock = DockStyle.Fill };

            // The settings side keeps its width when the control is resized; the display takes the rest.
            Size = new Size(1000, 440);
            mainSplitContainer = new SplitContainer { Name = "mainSplitContainer", Size = Size };
            mainSplitContainer.SplitterDistance = 650;
            mainSplitContainer.FixedPanel = FixedPanel.Panel1;
            mainSplitContainer.Dock = DockStyle.Fill;
            mainSplitContainer.Panel1.Controls.Add(tabControl);
            mainSplitContainer.Panel1.Controls.Add(lblControlState);
            mainSplitContainer.Panel2.Controls.Add(mCogRecordsDisplay);

            Controls.Add(mainSplitContainer);
            Controls.Add(tbrButtons);
            Controls.Add(sbrStatus);
            ShowSubjectState();
            pacer.Tick += (s, e) => DeliverPending();
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        /// <summary>True while the subject runs.</summary>
        [Browsable(false)]
        public bool SubjectInUse { get { return subjectInUse; } }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CogToolBase Subject
        {
            get { return GetSubject(); }
            set { SetSubject(value); }
        }

        public CogToolBase GetSubject() { return subject; }

        /// <summary>Follows the new subject's events instead of the old one's and, when the new
        /// subject is not null, calls InitializeFromSubject.</summary>
        public void SetSubject(CogToolBase value)
        {
            AssertSafe();
            if (ReferenceEquals(value, subject)) return;
            Unhook();
            subject = value;
            if (subject != null)
            {
                subject.Changed += Subject_Changed;
                subject.Running += Subject_Running;
                subject.Ran += Subject_Ran;
                InitializeFromSubject();
            }
            else
            {
                ShowSubjectState();
            }
        }

        private void Unhook()
        {
            if (subject == null) return;
            subject.Changed -= Subject_Changed;
            subject.Running -= Subject_Running;
            subject.Ran -= Subject_Ran;
        }

        /// <summary>Throws unless called on the thread that created this control.</summary>
        protected void AssertSafe()
        {
            if (Thread.CurrentThread != uiThread)
                throw new InvalidOperationException("This edit control may only be used on the thread that created it.");
        }

        /// <summary>Called on the UI thread when a subject is set: shows its state and last
        /// run.</summary>
        protected virtual void InitializeFromSubject()
        {
            AssertSafe();
            ShowSubjectState();
            ShowRunStatus();
            mCogRecordsDisplay.Record = subject == null ? null : subject.LastRunRecord;
        }

        /// <summary>Called on the UI thread for each Changed event of the subject. A new last-run
        /// record is shown in the records display.</summary>
        protected virtual void SubjectValuesChanged(object sender, CogChangedEventArgs e)
        {
            if (subject != null && (e.StateFlags & CogToolBase.SfCreateLastRunRecord) != 0)
                mCogRecordsDisplay.Record = subject.LastRunRecord;
        }

        /// <summary>Called on the UI thread when SubjectInUse changes.</summary>
        protected virtual void SubjectInUseChanged()
        {
            tbbRun.Enabled = subject != null && !subjectInUse;
        }

        private void RunSubject()
        {
            if (subject == null || subjectInUse) return;
            subject.Run();
        }

        private void Subject_Changed(object sender, CogChangedEventArgs e)
        {
            OnUiThread(sender, e.StateFlags, null, null);
        }

        private void Subject_Running(object sender, EventArgs e)
        {
            OnUiThread(sender, null, true, null);
        }

        private void Subject_Ran(object sender, EventArgs e)
        {
            OnUiThread(sender, null, false, ((CogToolBase)sender).RunStatus);
        }

        /// <summary>Handles a subject's event, or the events merged since the last delivery.</summary>
        private void Deliver(object sender, long? flags, bool? inUse, CogRunStatus status)
        {
            if (IsDisposed || !ReferenceEquals(sender, subject)) return;
            if (flags.HasValue) SubjectValuesChanged(sender, new CogChangedEventArgs(flags.Value));
            if (status != null) ShowRunStatus(status);
            if (inUse.HasValue) SetInUse(inUse.Value);
        }

        private void SetInUse(bool inUse)
        {
            if (subjectInUse == inUse) return;
            subjectInUse = inUse;
            SubjectInUseChanged();
        }

        /// <summary>Handles an event now on the UI thread. From another thread merges it into the
        /// pending ones and, unless they are being delivered already, posts their delivery without
        /// waiting. Before the control has a window nothing can be posted, and the event is
        /// dropped.</summary>
        private void OnUiThread(object sender, long? flags, bool? inUse, CogRunStatus status)
        {
            if (Thread.CurrentThread == uiThread)
            {
                Deliver(sender, flags, inUse, status);
                return;
            }
            if (!IsHandleCreated || IsDisposed) return;
            lock (pendingLock)
            {
                if (!ReferenceEquals(sender, pendingSender))
                {
                    pendingSender = sender;
                    pendingFlags = null; pendingInUse = null; pendingStatus = null;
                }
                if (flags.HasValue) pendingFlags = (pendingFlags ?? 0) | flags.Value;
                if (inUse.HasValue) pendingInUse = inUse;
                if (status != null) pendingStatus = status;
                if (posted) return;
                posted = true;
            }
            try
            {
                BeginInvoke((MethodInvoker)delegate { pacer.Start(); DeliverPending(); });
            }
            catch (InvalidOperationException)
            {
                // The window went away between the check and the post.
                lock (pendingLock) posted = false;
            }
        }

        /// <summary>Delivers the events merged since the last delivery. Then the pacer timer, which
        /// the message loop fires only when no message waits, delivers the next ones, so input and
        /// paint get their turn in between; with none merged it stops, and the next event posts
        /// again.</summary>
        private void DeliverPending()
        {
            object s; long? f; bool? u; CogRunStatus r;
            lock (pendingLock)
            {
                s = pendingSender; f = pendingFlags; u = pendingInUse; r = pendingStatus;
                if (s == null)
                {
                    pacer.Stop();
                    posted = false;
                    return;
                }
                pendingSender = null; pendingFlags = null; pendingInUse = null; pendingStatus = null;
            }
            Deliver(s, f, u, r);
        }

        private void ShowSubjectState()
        {
            lblControlState.Text = subject == null ? "No tool" : subject.GetType().Name;
            tbbRun.Enabled = subject != null && !subjectInUse;
        }

        private void ShowRunStatus() { ShowRunStatus(subject == null ? null : subject.RunStatus); }

        private void ShowRunStatus(CogRunStatus status)
        {
            sbpStatusCode.Text = status == null ? "" : status.Result.ToString();
            sbpStatusMessage.Text = status == null ? "" : status.Message;
            sbpProcessingTime.Text = status == null ? "" : status.ProcessingTime.ToString("0.0") + " ms";
            sbpTotalTime.Text = sbpProcessingTime.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Unhook();
                subject = null;
                pacer.Dispose();
                mToolTips.Dispose();
                imlButtons.Dispose();
                mCogRecordsDisplay.Image?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
namespace MessageBoxDemo
{
    internal partial class ProgressBarForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;
        /// <summary>
        /// The bar is public, so other code can move its value while the work runs.
        /// </summary>
        public System.Windows.Forms.ProgressBar progressBar1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ProgressBarForm()
        {
            // A static constructor runs once per application domain, before the first instance is
            // created or any static member is used.
            RunStaticInit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProgressBarForm()
        {
            // The startup tasks run before any control is built, on every construction.
            RunStartupTasks();
            // This runs on the instance before InitializeComponent, so the progress bar and the
            // other controls do not exist yet at this point.
            dhuCb715MGYpW7Wi0YR(this);
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // The components container may be null, so it is disposed only when it exists and only
            // on an explicit Dispose, never from the finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The base call must run even when disposing is false, so the form's own handle is
            // still released.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(System.Type.GetTypeFromHandle(Metadata.TokenResolver.GetTypeHandle(typeof(ProgressBarForm).MetadataToken)));
            progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            progressBar1.Dock = System.Windows.Forms.DockStyle.Fill;
            progressBar1.Location = new System.Drawing.Point(0, 0);
            SetProgressBarName(progressBar1, GetResource(13940));
            progressBar1.Size = new System.Drawing.Size(123, 10);
            SetTabIndex(progressBar1, 0);
            SetProgressValue(progressBar1, 65);
            SetAutoScaleBaseSize(this, new System.Drawing.Size(5, 13));
            SetClientSize(this, new System.Drawing.Size(123, 10));
            ((System.Windows.Forms.Control.ControlCollection)GetControls(this)).Add((System.Windows.Forms.Control)progressBar1);
            SetFormBorderStyle(this, System.Windows.Forms.FormBorderStyle.FixedToolWindow);
            SetIcon(this, (System.Drawing.Icon)resources.GetObject(Licensing2.AssemblyIntegrity.DecodeString(13968)));
            SetFormName(this, GetResource(13992));
            SetStartPosition(this, System.Windows.Forms.FormStartPosition.CenterScreen);
            SetText(this, GetResource(14018));
            SetTopMost(this, true);
            ResumeControlLayout(this, false);
        }
        /// <summary>
        /// Stands for the base constructor call, which C# has already made before the body runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void dhuCb715MGYpW7Wi0YR(object e)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RunStartupTasks()
        {
            Bootstrap.Launcher.DoNothing();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResource(int e)
        {
            return Licensing2.AssemblyIntegrity.DecodeString(e);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetProgressBarName(object e, object o)
        {
            ((System.Windows.Forms.Control)e).Name = (string)o;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTabIndex(object e, int o)
        {
            ((System.Windows.Forms.Control)e).TabIndex = o;
        }
        /// <summary>
        /// Assigning Value runs ProgressBar's range check, so with the default Minimum of 0 and
        /// Maximum of 100, 65 is accepted, and a value outside that range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetProgressValue(object e, int o)
        {
            ((System.Windows.Forms.ProgressBar)e).Value = o;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleBaseSize(object e, System.Drawing.Size o)
        {
            ((System.Windows.Forms.Form)e).AutoScaleBaseSize = o;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetClientSize(object e, System.Drawing.Size o)
        {
            ((System.Windows.Forms.Form)e).ClientSize = o;
        }
        /// <summary>
        /// The collection is returned as object, so the caller casts it back to
        /// Control.ControlCollection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetControls(object e)
        {
            return ((System.Windows.Forms.Control)e).Controls;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormBorderStyle(object e, System.Windows.Forms.FormBorderStyle o)
        {
            ((System.Windows.Forms.Form)e).FormBorderStyle = o;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetIcon(object e, object o)
        {
            ((System.Windows.Forms.Form)e).Icon = (System.Drawing.Icon)o;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormName(object e, object o)
        {
            ((System.Windows.Forms.Control)e).Name = (string)o;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetStartPosition(object e, System.Windows.Forms.FormStartPosition o)
        {
            ((System.Windows.Forms.Form)e).StartPosition = o;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetText(object e, object o)
        {
            ((System.Windows.Forms.Control)e).Text = (string)o;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTopMost(object e, bool o)
        {
            ((System.Windows.Forms.Form)e).TopMost = o;
        }
        /// <summary>
        /// Passing false applies the pending layout without forcing an immediate layout pass, which
        /// ends the SuspendLayout begun at the start of InitializeComponent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResumeControlLayout(object e, bool o)
        {
            ((System.Windows.Forms.Control)e).ResumeLayout(o);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RunStaticInit()
        {
            Bootstrap.Resources.ResourceLoader.EnsureHandlerRegistered();
        }
    }
}

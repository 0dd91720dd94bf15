/*
 * Builds a small topmost tool window, centred on screen, whose only child is a progress bar
 * filling the client area at a fixed value of 65. The static constructor runs RunStaticInit once,
 * before any instance exists; each instance constructor then calls RunStartupTasks and builds the
 * controls in InitializeComponent. Every property assignment in InitializeComponent goes through a
 * static helper that takes an object and casts it to the WinForms type, so passing the wrong type
 * throws InvalidCastException. Control names, caption and icon key come from GetResource or
 * DecodeString by numeric id.
 */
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
        /// Public so other code can change the bar, but it stays null until InitializeComponent has
        /// run in the constructor.
        /// </summary>
        public System.Windows.Forms.ProgressBar progressBar1;

        /// <summary>
        /// The runtime runs this once per AppDomain before first use of the type, so the
        /// registration in RunStaticInit happens before InitializeComponent creates its
        /// ResourceManager.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static ProgressBarForm()
        {
            RunStaticInit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProgressBarForm()
        {
            // Runs before any control exists, so it cannot depend on progressBar1.
            RunStartupTasks();
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // disposing is false on the finalizer path, where managed objects must not be touched;
            // the null check covers components never being assigned.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The base call releases the window handle and child controls, so it runs even when
            // components is null.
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
            ((System.Windows.Forms.Control.ControlCollection)GetControls(this)).Add(progressBar1);
            SetFormBorderStyle(this, System.Windows.Forms.FormBorderStyle.FixedToolWindow);
            SetIcon(this, resources.GetObject(Licensing2.AssemblyIntegrity.DecodeString(13968)));
            SetFormName(this, GetResource(13992));
            SetStartPosition(this, System.Windows.Forms.FormStartPosition.CenterScreen);
            SetText(this, GetResource(14018));
            SetTopMost(this, true);
            ResumeControlLayout(this, false);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RunStartupTasks()
        {
            Bootstrap.Launcher.DoNothing();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResource(int id)
        {
            // Callers cast the result to string, so a non-string result fails in the setter rather
            // than here.
            return Licensing2.AssemblyIntegrity.DecodeString(id);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetProgressBarName(object control, object name)
        {
            ((System.Windows.Forms.Control)control).Name = (string)name;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTabIndex(object control, int value)
        {
            ((System.Windows.Forms.Control)control).TabIndex = value;
        }
        /// <summary>
        /// With the default range of 0 to 100, 65 draws the bar about two-thirds full; a value
        /// outside Minimum to Maximum throws ArgumentOutOfRangeException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetProgressValue(object bar, int value)
        {
            ((System.Windows.Forms.ProgressBar)bar).Value = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleBaseSize(object form, System.Drawing.Size value)
        {
            ((System.Windows.Forms.Form)form).AutoScaleBaseSize = value;
        }
        /// <summary>
        /// 123 by 10 equals the bar's size, and with Dock Fill the bar covers the whole client
        /// area.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetClientSize(object form, System.Drawing.Size value)
        {
            ((System.Windows.Forms.Form)form).ClientSize = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetControls(object control)
        {
            // Returned as object, so InitializeComponent casts it back to ControlCollection before
            // calling Add.
            return ((System.Windows.Forms.Control)control).Controls;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormBorderStyle(object form, System.Windows.Forms.FormBorderStyle value)
        {
            ((System.Windows.Forms.Form)form).FormBorderStyle = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetIcon(object form, object icon)
        {
            ((System.Windows.Forms.Form)form).Icon = (System.Drawing.Icon)icon;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormName(object control, object name)
        {
            ((System.Windows.Forms.Control)control).Name = (string)name;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetStartPosition(object form, System.Windows.Forms.FormStartPosition value)
        {
            ((System.Windows.Forms.Form)form).StartPosition = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetText(object control, object text)
        {
            ((System.Windows.Forms.Control)control).Text = (string)text;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTopMost(object form, bool value)
        {
            ((System.Windows.Forms.Form)form).TopMost = value;
        }
        /// <summary>
        /// Passing false resumes layout without forcing an immediate layout pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResumeControlLayout(object control, bool performLayout)
        {
            ((System.Windows.Forms.Control)control).ResumeLayout(performLayout);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RunStaticInit()
        {
            Bootstrap.Resources.ResourceLoader.EnsureHandlerRegistered();
        }
    }
}

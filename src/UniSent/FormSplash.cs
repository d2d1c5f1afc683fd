/*
 * A borderless window, centered on screen and kept off the taskbar, that shows the name in bold
 * and closes itself once. Its timer is enabled when the form is built, fires after 2000 ms, and
 * its handler then closes the form.
 */
using System;
using System.Windows.Forms;

namespace UniSent
{
    /// <summary>
    ///   SPLASH FORM -
    ///     Shown at startup; it closes itself after about two seconds.
    /// </summary>
    public class FormSplash : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Timer timerClose;

        public FormSplash()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelName = new System.Windows.Forms.Label();
            this.timerClose = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.labelName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelName.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
            this.labelName.Text = "UniSent";
            this.labelName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.timerClose.Enabled = true;
            this.timerClose.Interval = 2000;
            this.timerClose.Tick += new System.EventHandler(this.timerClose_Tick);
            this.ClientSize = new System.Drawing.Size(300, 100);
            this.Controls.Add(this.labelName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UniSent";
            this.ResumeLayout(false);
        }

        private void timerClose_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so that it cannot tick again while Close runs.
            this.timerClose.Stop();
            this.Close();
        }
    }
}

using System;
using System.Windows.Forms;

/// <summary>
/// The sending indicator: a marquee bar. Once shown it sets the event it was given, so that
/// whoever closes it knows the window exists.
/// </summary>
public sealed partial class ProgressForm
{
    private void InitializeComponent()
    {
        this.progressBar1 = new System.Windows.Forms.ProgressBar();
        this.SuspendLayout();
        this.progressBar1.Location = new System.Drawing.Point(12, 12);
        this.progressBar1.Size = new System.Drawing.Size(300, 23);
        this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
        this.ClientSize = new System.Drawing.Size(324, 47);
        this.ControlBox = false;
        this.Controls.Add(this.progressBar1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Name = "ProgressForm";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "PD Email Sender";
        this.Shown += new System.EventHandler(this.ProgressForm_Shown);
        this.ResumeLayout(false);
    }

    private void ProgressForm_Shown(object sender, EventArgs e)
    {
        objShownEvent.Set();
    }
}

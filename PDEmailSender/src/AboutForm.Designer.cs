using System;
using System.Windows.Forms;

/// <summary>
/// Product name and version, and OK.
/// </summary>
public sealed partial class AboutForm
{
    private void InitializeComponent()
    {
        this.label1 = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.btnOk = new System.Windows.Forms.Button();
        this.SuspendLayout();
        this.label1.Location = new System.Drawing.Point(12, 15);
        this.label1.Size = new System.Drawing.Size(260, 20);
        this.label1.Text = Application.ProductName;
        this.label2.Location = new System.Drawing.Point(12, 40);
        this.label2.Size = new System.Drawing.Size(260, 20);
        this.label2.Text = "Version " + Application.ProductVersion;
        this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.btnOk.Location = new System.Drawing.Point(197, 70);
        this.btnOk.Size = new System.Drawing.Size(75, 23);
        this.btnOk.Text = "OK";
        this.AcceptButton = this.btnOk;
        this.ClientSize = new System.Drawing.Size(284, 105);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "AboutForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "About";
        this.ResumeLayout(false);
    }
}

using System;
using System.Windows.Forms;

/// <summary>
/// The recipients dialog: To, Cc and Bcc carry the three address lists.
/// </summary>
public sealed partial class LogonForm
{
    private void InitializeComponent()
    {
        this.label4 = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.textBox1 = new System.Windows.Forms.TextBox();
        this.label2 = new System.Windows.Forms.Label();
        this.textBox2 = new System.Windows.Forms.TextBox();
        this.label3 = new System.Windows.Forms.Label();
        this.textBox3 = new System.Windows.Forms.TextBox();
        this.cmdOk = new System.Windows.Forms.Button();
        this.cmdCancel = new System.Windows.Forms.Button();
        this.SuspendLayout();
        this.label4.Location = new System.Drawing.Point(12, 9);
        this.label4.Size = new System.Drawing.Size(440, 20);
        this.label4.Text = "Recipients (separate the addresses with ;)";
        this.label1.Location = new System.Drawing.Point(12, 38);
        this.label1.Size = new System.Drawing.Size(50, 20);
        this.label1.Text = "To:";
        this.textBox1.Location = new System.Drawing.Point(70, 35);
        this.textBox1.Size = new System.Drawing.Size(380, 20);
        this.textBox1.TabIndex = 0;
        this.label2.Location = new System.Drawing.Point(12, 64);
        this.label2.Size = new System.Drawing.Size(50, 20);
        this.label2.Text = "Cc:";
        this.textBox2.Location = new System.Drawing.Point(70, 61);
        this.textBox2.Size = new System.Drawing.Size(380, 20);
        this.textBox2.TabIndex = 1;
        this.label3.Location = new System.Drawing.Point(12, 90);
        this.label3.Size = new System.Drawing.Size(50, 20);
        this.label3.Text = "Bcc:";
        this.textBox3.Location = new System.Drawing.Point(70, 87);
        this.textBox3.Size = new System.Drawing.Size(380, 20);
        this.textBox3.TabIndex = 2;
        this.cmdOk.Location = new System.Drawing.Point(294, 120);
        this.cmdOk.Size = new System.Drawing.Size(75, 23);
        this.cmdOk.TabIndex = 3;
        this.cmdOk.Text = "OK";
        this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
        this.cmdCancel.Location = new System.Drawing.Point(375, 120);
        this.cmdCancel.Size = new System.Drawing.Size(75, 23);
        this.cmdCancel.TabIndex = 4;
        this.cmdCancel.Text = "Cancel";
        this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
        this.AcceptButton = this.cmdOk;
        this.ClientSize = new System.Drawing.Size(462, 155);
        this.Controls.Add(this.cmdCancel);
        this.Controls.Add(this.cmdOk);
        this.Controls.Add(this.textBox3);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.textBox2);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.textBox1);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.label4);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "LogonForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "PD Email Sender";
        this.Load += new System.EventHandler(this.LogonForm_Load);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private void LogonForm_Load(object sender, EventArgs e)
    {
        textBox1.Text = To;
        textBox2.Text = Cc;
        textBox3.Text = Bcc;
    }

    private void cmdOk_Click(object sender, EventArgs e)
    {
        To = textBox1.Text;
        Cc = textBox2.Text;
        Bcc = textBox3.Text;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void cmdCancel_Click(object sender, EventArgs e)
    {
        Close();
    }
}

using System;
using System.Windows.Forms;

/// <summary>
/// The compose window: the message as Program prepared it, to be checked and sent.
/// </summary>
public sealed partial class MainForm
{
    private void InitializeComponent()
    {
        this.menuStrip1 = new System.Windows.Forms.MenuStrip();
        this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStrip1 = new System.Windows.Forms.ToolStrip();
        this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
        this.label1 = new System.Windows.Forms.Label();
        this.txtTo = new System.Windows.Forms.TextBox();
        this.label2 = new System.Windows.Forms.Label();
        this.txtCc = new System.Windows.Forms.TextBox();
        this.label3 = new System.Windows.Forms.Label();
        this.txtBcc = new System.Windows.Forms.TextBox();
        this.label4 = new System.Windows.Forms.Label();
        this.txtSubject = new System.Windows.Forms.TextBox();
        this.label6 = new System.Windows.Forms.Label();
        this.txtAttachment = new System.Windows.Forms.TextBox();
        this.label5 = new System.Windows.Forms.Label();
        this.cmbPriority = new System.Windows.Forms.ComboBox();
        this.txtBody = new System.Windows.Forms.TextBox();
        this.menuStrip1.SuspendLayout();
        this.toolStrip1.SuspendLayout();
        this.SuspendLayout();
        // 
        // menuStrip1
        // 
        this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.toolStripMenuItem1 });
        this.menuStrip1.Name = "menuStrip1";
        this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.toolStripMenuItem14 });
        this.toolStripMenuItem1.Name = "toolStripMenuItem1";
        this.toolStripMenuItem1.Text = "&Help";
        this.toolStripMenuItem14.Name = "toolStripMenuItem14";
        this.toolStripMenuItem14.Text = "&About";
        this.toolStripMenuItem14.Click += new System.EventHandler(this.toolStripMenuItem14_Click);
        // 
        // toolStrip1
        // 
        this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.toolStripButton1 });
        this.toolStrip1.Location = new System.Drawing.Point(0, 24);
        this.toolStrip1.Name = "toolStrip1";
        this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.toolStripButton1.Name = "toolStripButton1";
        this.toolStripButton1.Text = "&Send";
        this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
        // 
        // recipients, subject, attachments, priority
        // 
        this.label1.Location = new System.Drawing.Point(12, 58);
        this.label1.Size = new System.Drawing.Size(80, 20);
        this.label1.Text = "To:";
        this.txtTo.Location = new System.Drawing.Point(100, 55);
        this.txtTo.Size = new System.Drawing.Size(460, 20);
        this.txtTo.TabIndex = 0;
        this.label2.Location = new System.Drawing.Point(12, 84);
        this.label2.Size = new System.Drawing.Size(80, 20);
        this.label2.Text = "Cc:";
        this.txtCc.Location = new System.Drawing.Point(100, 81);
        this.txtCc.Size = new System.Drawing.Size(460, 20);
        this.txtCc.TabIndex = 1;
        this.label3.Location = new System.Drawing.Point(12, 110);
        this.label3.Size = new System.Drawing.Size(80, 20);
        this.label3.Text = "Bcc:";
        this.txtBcc.Location = new System.Drawing.Point(100, 107);
        this.txtBcc.Size = new System.Drawing.Size(460, 20);
        this.txtBcc.TabIndex = 2;
        this.label4.Location = new System.Drawing.Point(12, 136);
        this.label4.Size = new System.Drawing.Size(80, 20);
        this.label4.Text = "Subject:";
        this.txtSubject.Location = new System.Drawing.Point(100, 133);
        this.txtSubject.Size = new System.Drawing.Size(460, 20);
        this.txtSubject.TabIndex = 3;
        this.label6.Location = new System.Drawing.Point(12, 162);
        this.label6.Size = new System.Drawing.Size(80, 20);
        this.label6.Text = "Attachments:";
        this.txtAttachment.Location = new System.Drawing.Point(100, 159);
        this.txtAttachment.ReadOnly = true;
        this.txtAttachment.Size = new System.Drawing.Size(460, 20);
        this.txtAttachment.TabStop = false;
        this.label5.Location = new System.Drawing.Point(12, 188);
        this.label5.Size = new System.Drawing.Size(80, 20);
        this.label5.Text = "Priority:";
        this.cmbPriority.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cmbPriority.Items.AddRange(new object[] { "Low", "Normal", "High" });
        this.cmbPriority.Location = new System.Drawing.Point(100, 185);
        this.cmbPriority.Size = new System.Drawing.Size(120, 21);
        this.cmbPriority.TabIndex = 4;
        // 
        // txtBody
        // 
        this.txtBody.Location = new System.Drawing.Point(12, 215);
        this.txtBody.Multiline = true;
        this.txtBody.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.txtBody.Size = new System.Drawing.Size(548, 220);
        this.txtBody.TabIndex = 5;
        // 
        // MainForm
        // 
        this.ClientSize = new System.Drawing.Size(572, 447);
        this.Controls.Add(this.txtBody);
        this.Controls.Add(this.cmbPriority);
        this.Controls.Add(this.label5);
        this.Controls.Add(this.txtAttachment);
        this.Controls.Add(this.label6);
        this.Controls.Add(this.txtSubject);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.txtBcc);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.txtCc);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.txtTo);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.toolStrip1);
        this.Controls.Add(this.menuStrip1);
        this.MainMenuStrip = this.menuStrip1;
        this.Name = "MainForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "PD Email Sender";
        this.Load += new System.EventHandler(this.MainForm_Load);
        this.menuStrip1.ResumeLayout(false);
        this.toolStrip1.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private void MainForm_Load(object sender, EventArgs e)
    {
        txtTo.Text = Program.MailTo;
        txtCc.Text = Program.MailCc;
        txtBcc.Text = Program.MailBcc;
        txtSubject.Text = Program.MailSubject;
        txtBody.Text = Program.MailBody;
        txtAttachment.Text = string.Join("; ", Program.FileNames);
        cmbPriority.SelectedIndex = Program.MailPriority;
    }

    /// <summary>
    /// Send: the window's values go back to Program, which sends them; the window waits for the
    /// send to finish when it started, then closes.
    /// </summary>
    private void toolStripButton1_Click(object sender, EventArgs e)
    {
        Program.MailTo = txtTo.Text;
        Program.MailCc = txtCc.Text;
        Program.MailBcc = txtBcc.Text;
        Program.MailSubject = txtSubject.Text;
        Program.MailBody = txtBody.Text;
        Program.MailPriority = cmbPriority.SelectedIndex;

        Program.IsBusy = true;
        if (Program.SendOverSmtp())
            Program.PumpMessagesWhileBusy();
        Close();
    }

    private void toolStripMenuItem14_Click(object sender, EventArgs e)
    {
        using (AboutForm about = new AboutForm())
        {
            about.ShowDialog(this);
        }
    }
}

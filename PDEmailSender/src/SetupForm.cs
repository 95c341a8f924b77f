/*
 * Shows a profile's SMTP host, port, sender address, user name, password and SSL flag, and writes
 * them back to the registry. The constructor fixes the registry key from the command line before
 * Load reads anything, so SetupForm_Load and cmdOk_Click both work on that same key. Cancel closes
 * without writing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// The SMTP settings of a profile, the ones SendOverSmtp and IsSmtpConfigured read, under the
/// profile's send-options key. OK saves them; Cancel leaves them as they were.
/// </summary>
public sealed partial class SetupForm : System.Windows.Forms.Form
{
    private System.ComponentModel.IContainer components;
    private Label label1;
    private Label label2;
    private Label label3;
    private Label label4;
    private Label label5;
    private TextBox txtHost;
    private TextBox txtPort;
    private TextBox txtAddress;
    private TextBox txtUser;
    private TextBox txtPassword;
    private CheckBox chkSsl;
    private Button cmdOk;
    private Button cmdCancel;
    private RegistrySettings settings;

    public SetupForm()
    {
        InitializeComponent();

        // Two arguments name the profile itself; one argument names a job, whose profile is used.
        settings = new RegistrySettings();
        // Needs at least one command-line argument after the program path; with exactly two, that
        // argument is the profile key itself.
        settings.SubKeyPath = Environment.GetCommandLineArgs()[1];
        if (Environment.GetCommandLineArgs().Length != 3)
        {
            // With any other argument count, the argument is read as a job key, and the ProfileKey
            // value stored there becomes the key instead.
            settings.SubKeyPath = settings.GetValue(RegistrySettings.SettingKey.ProfileKey);
        }
        // The settings sit one level below, under ValueNames[1], so every later read and write
        // lands there.
        settings.SubKeyPath += "\\" + RegistrySettings.ValueNames[1];
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.label1 = new System.Windows.Forms.Label();
        this.txtHost = new System.Windows.Forms.TextBox();
        this.label2 = new System.Windows.Forms.Label();
        this.txtPort = new System.Windows.Forms.TextBox();
        this.label3 = new System.Windows.Forms.Label();
        this.txtAddress = new System.Windows.Forms.TextBox();
        this.label4 = new System.Windows.Forms.Label();
        this.txtUser = new System.Windows.Forms.TextBox();
        this.label5 = new System.Windows.Forms.Label();
        this.txtPassword = new System.Windows.Forms.TextBox();
        this.chkSsl = new System.Windows.Forms.CheckBox();
        this.cmdOk = new System.Windows.Forms.Button();
        this.cmdCancel = new System.Windows.Forms.Button();
        this.SuspendLayout();
        this.label1.Location = new System.Drawing.Point(12, 15);
        this.label1.Size = new System.Drawing.Size(110, 20);
        this.label1.Text = "SMTP server:";
        this.txtHost.Location = new System.Drawing.Point(130, 12);
        this.txtHost.Size = new System.Drawing.Size(250, 20);
        this.txtHost.TabIndex = 0;
        this.label2.Location = new System.Drawing.Point(12, 41);
        this.label2.Size = new System.Drawing.Size(110, 20);
        this.label2.Text = "Port:";
        this.txtPort.Location = new System.Drawing.Point(130, 38);
        this.txtPort.Size = new System.Drawing.Size(80, 20);
        this.txtPort.TabIndex = 1;
        this.label3.Location = new System.Drawing.Point(12, 67);
        this.label3.Size = new System.Drawing.Size(110, 20);
        this.label3.Text = "Sender address:";
        this.txtAddress.Location = new System.Drawing.Point(130, 64);
        this.txtAddress.Size = new System.Drawing.Size(250, 20);
        this.txtAddress.TabIndex = 2;
        this.label4.Location = new System.Drawing.Point(12, 93);
        this.label4.Size = new System.Drawing.Size(110, 20);
        this.label4.Text = "User name:";
        this.txtUser.Location = new System.Drawing.Point(130, 90);
        this.txtUser.Size = new System.Drawing.Size(250, 20);
        this.txtUser.TabIndex = 3;
        this.label5.Location = new System.Drawing.Point(12, 119);
        this.label5.Size = new System.Drawing.Size(110, 20);
        this.label5.Text = "Password:";
        this.txtPassword.Location = new System.Drawing.Point(130, 116);
        this.txtPassword.Size = new System.Drawing.Size(250, 20);
        this.txtPassword.TabIndex = 4;
        this.txtPassword.UseSystemPasswordChar = true;
        this.chkSsl.Location = new System.Drawing.Point(130, 142);
        this.chkSsl.Size = new System.Drawing.Size(250, 20);
        this.chkSsl.TabIndex = 5;
        this.chkSsl.Text = "Secure connection (SSL)";
        this.cmdOk.Location = new System.Drawing.Point(224, 175);
        this.cmdOk.Size = new System.Drawing.Size(75, 23);
        this.cmdOk.TabIndex = 6;
        this.cmdOk.Text = "OK";
        this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
        this.cmdCancel.Location = new System.Drawing.Point(305, 175);
        this.cmdCancel.Size = new System.Drawing.Size(75, 23);
        this.cmdCancel.TabIndex = 7;
        this.cmdCancel.Text = "Cancel";
        this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
        this.AcceptButton = this.cmdOk;
        this.ClientSize = new System.Drawing.Size(392, 210);
        this.Controls.Add(this.cmdCancel);
        this.Controls.Add(this.cmdOk);
        this.Controls.Add(this.chkSsl);
        this.Controls.Add(this.txtPassword);
        this.Controls.Add(this.label5);
        this.Controls.Add(this.txtUser);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.txtAddress);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.txtPort);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.txtHost);
        this.Controls.Add(this.label1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "SetupForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "PD Email Sender - SMTP";
        this.Load += new System.EventHandler(this.SetupForm_Load);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private void SetupForm_Load(object sender, EventArgs e)
    {
        txtHost.Text = settings.GetValue(RegistrySettings.SettingKey.SmtpHost);
        txtPort.Text = settings.GetValue(RegistrySettings.SettingKey.SmtpPort);
        txtAddress.Text = settings.GetValue(RegistrySettings.SettingKey.SmtpAddress);
        txtUser.Text = settings.GetValue(RegistrySettings.SettingKey.SmtpUser);
        // The stored password is unprotected and then decoded before it is shown.
        txtPassword.Text = AttachmentHelper.DecodePassword(AttachmentHelper.UnprotectPassword(settings.GetValue(RegistrySettings.SettingKey.SmtpPassword)));
        // Anything other than "1", including an empty or missing value, leaves the box unchecked.
        chkSsl.Checked = settings.GetValue(RegistrySettings.SettingKey.SmtpSsl) == "1";
    }

    private void cmdOk_Click(object sender, EventArgs e)
    {
        // Each value is written as the text the window shows; SSL is written as "1" or "0",
        // matching the check in SetupForm_Load.
        settings.SetValue(RegistrySettings.SettingKey.SmtpHost, txtHost.Text);
        settings.SetValue(RegistrySettings.SettingKey.SmtpPort, txtPort.Text);
        settings.SetValue(RegistrySettings.SettingKey.SmtpAddress, txtAddress.Text);
        settings.SetValue(RegistrySettings.SettingKey.SmtpUser, txtUser.Text);
        settings.SetValue(RegistrySettings.SettingKey.SmtpPassword, AttachmentHelper.ProtectPassword(txtPassword.Text));
        settings.SetValue(RegistrySettings.SettingKey.SmtpSsl, chkSsl.Checked ? "1" : "0");
        Close();
    }

    private void cmdCancel_Click(object sender, EventArgs e)
    {
        Close();
    }
}

/*
 * Shows a fixed dialog of status icons beside text labels, and colours each icon green or red from
 * registry checks when the form loads. The constructor builds the controls, which start with the
 * images set in InitializeComponent. The Load handler then creates one SystemChecker and maps each
 * of its results to a green or red image. Icons that Load never touches keep their initial image.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using Microsoft.Win32;


public sealed class RequirementsForm : System.Windows.Forms.Form
{

	#region Private fields

	#region designer controls and fields
	private System.Windows.Forms.Button closeBtn;
	private System.Windows.Forms.Label lblEditorVersion;
	private System.Windows.Forms.Label lblAthor;
	private System.Windows.Forms.Label lblAthorEmail;
	private System.Windows.Forms.Label lblWeb;
	private System.Windows.Forms.Label lblWebVisualEditor;
	private System.Windows.Forms.Label lblFreeLicense;
	private System.Windows.Forms.Label lblLicense;
	private Label lblOS;
	private Label label2;
	private Label label1;
	private Label label3;
	private Label label4;
	private Label label5;
	private Label label6;
	private PictureBox picWin32;
	private PictureBox picIsAdmin;
	private PictureBox picIisRunning;
	private PictureBox picMsDtcRunning;
	private PictureBox picSqlAccess;
	private PictureBox picMsaccessMdac;
	private PictureBox picDotnetEnterprise;
	private PictureBox picWinnovativeFolder;
	private PictureBox picWebMatrix;
	private PictureBox picKeyPresent;
	private PictureBox picCurrentUserIsAdministrator;
	private PictureBox picVisualStudio;
	private PictureBox picIisWebServices;
	private System.ComponentModel.Container components = null;
	#endregion
	#endregion

	#region Constructors

	public RequirementsForm()
	{
		// Builds every control and subscribes RequirementsForm_Load, so the checks run when the
		// form is loaded, before it is first shown.
		InitializeComponent();
	}

	#endregion

	#region Protected methods

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{			
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}


	#endregion

	#region Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RequirementsForm));
		this.closeBtn = new System.Windows.Forms.Button();
		this.lblEditorVersion = new System.Windows.Forms.Label();
		this.lblAthor = new System.Windows.Forms.Label();
		this.lblAthorEmail = new System.Windows.Forms.Label();
		this.lblWeb = new System.Windows.Forms.Label();
		this.lblWebVisualEditor = new System.Windows.Forms.Label();
		this.lblFreeLicense = new System.Windows.Forms.Label();
		this.lblLicense = new System.Windows.Forms.Label();
		this.lblOS = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.label3 = new System.Windows.Forms.Label();
		this.label4 = new System.Windows.Forms.Label();
		this.label1 = new System.Windows.Forms.Label();
		this.picWin32 = new System.Windows.Forms.PictureBox();
		this.picIsAdmin = new System.Windows.Forms.PictureBox();
		this.picIisRunning = new System.Windows.Forms.PictureBox();
		this.picMsDtcRunning = new System.Windows.Forms.PictureBox();
		this.picSqlAccess = new System.Windows.Forms.PictureBox();
		this.picMsaccessMdac = new System.Windows.Forms.PictureBox();
		this.picDotnetEnterprise = new System.Windows.Forms.PictureBox();
		this.picWinnovativeFolder = new System.Windows.Forms.PictureBox();
		this.picWebMatrix = new System.Windows.Forms.PictureBox();
		this.picKeyPresent = new System.Windows.Forms.PictureBox();
		this.picCurrentUserIsAdministrator = new System.Windows.Forms.PictureBox();
		this.picVisualStudio = new System.Windows.Forms.PictureBox();
		this.label5 = new System.Windows.Forms.Label();
		this.picIisWebServices = new System.Windows.Forms.PictureBox();
		this.label6 = new System.Windows.Forms.Label();
		((System.ComponentModel.ISupportInitialize)(this.picWin32)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picIsAdmin)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picIisRunning)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picMsDtcRunning)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picSqlAccess)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picMsaccessMdac)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picDotnetEnterprise)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picWinnovativeFolder)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picWebMatrix)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picKeyPresent)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picCurrentUserIsAdministrator)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picVisualStudio)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.picIisWebServices)).BeginInit();
		this.SuspendLayout();
		// 
		// closeBtn
		// 
		this.closeBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.closeBtn.Location = new System.Drawing.Point(226, 304);
		this.closeBtn.Name = "closeBtn";
		this.closeBtn.Size = new System.Drawing.Size(88, 24);
		this.closeBtn.TabIndex = 1;
		this.closeBtn.Text = "Close";
		this.closeBtn.Click += new System.EventHandler(this.Close_Click);
		// 
		// lblEditorVersion
		// 
		this.lblEditorVersion.AutoSize = true;
		this.lblEditorVersion.Location = new System.Drawing.Point(40, 40);
		this.lblEditorVersion.Name = "lblEditorVersion";
		this.lblEditorVersion.Size = new System.Drawing.Size(364, 13);
		this.lblEditorVersion.TabIndex = 2;
		this.lblEditorVersion.Text = "Document Converter Service version 1.0.7.117 - latest available version";
		// 
		// lblAthor
		// 
		this.lblAthor.AutoSize = true;
		this.lblAthor.Location = new System.Drawing.Point(40, 61);
		this.lblAthor.Name = "lblAthor";
		this.lblAthor.Size = new System.Drawing.Size(370, 13);
		this.lblAthor.TabIndex = 3;
		this.lblAthor.Text = "© 2014 Winnovative Software - http://www.winnovative-software.example";
		// 
		// lblAthorEmail
		// 
		this.lblAthorEmail.AutoSize = true;
		this.lblAthorEmail.Location = new System.Drawing.Point(40, 81);
		this.lblAthorEmail.Name = "lblAthorEmail";
		this.lblAthorEmail.Size = new System.Drawing.Size(464, 13);
		this.lblAthorEmail.TabIndex = 4;
		this.lblAthorEmail.Text = "Documentation: https://winnovative-software.example/docs/documentconverter/html/167ae" +
"3ac-7b6c-0c66-9655-57b82b246421.htm";
		// 
		// lblWeb
		// 
		this.lblWeb.AutoSize = true;
		this.lblWeb.Location = new System.Drawing.Point(40, 101);
		this.lblWeb.Name = "lblWeb";
		this.lblWeb.Size = new System.Drawing.Size(221, 13);
		this.lblWeb.TabIndex = 5;
		this.lblWeb.Text = "Visual Editor: https://winnovative-software.example/web-tools";
		// 
		// lblWebVisualEditor
		// 
		this.lblWebVisualEditor.AutoSize = true;
		this.lblWebVisualEditor.Location = new System.Drawing.Point(40, 121);
		this.lblWebVisualEditor.Name = "lblWebVisualEditor";
		this.lblWebVisualEditor.Size = new System.Drawing.Size(253, 13);
		this.lblWebVisualEditor.TabIndex = 9;
		this.lblWebVisualEditor.Text = "Support is available at https://support.example/support-plan/";
		// 
		// lblFreeLicense
		// 
		this.lblFreeLicense.AutoSize = true;
		this.lblFreeLicense.Location = new System.Drawing.Point(40, 141);
		this.lblFreeLicense.Name = "lblFreeLicense";
		this.lblFreeLicense.Size = new System.Drawing.Size(111, 13);
		this.lblFreeLicense.TabIndex = 10;
		this.lblFreeLicense.Text = "For InProc methods: ";
		// 
		// lblLicense
		// 
		this.lblLicense.AutoSize = true;
		this.lblLicense.Location = new System.Drawing.Point(40, 161);
		this.lblLicense.Name = "lblLicense";
		this.lblLicense.Size = new System.Drawing.Size(112, 13);
		this.lblLicense.TabIndex = 11;
		this.lblLicense.Text = "For Out Proc methods: ";
		// 
		// lblOS
		// 
		this.lblOS.AutoSize = true;
		this.lblOS.Location = new System.Drawing.Point(40, 181);
		this.lblOS.Name = "lblOS";
		this.lblOS.Size = new System.Drawing.Size(229, 13);
		this.lblOS.TabIndex = 12;
		this.lblOS.Text = " IIS Web application Base Directory Windows folder";
		// 
		// label2
		// 
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(40, 201);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(117, 13);
		this.label2.TabIndex = 13;
		this.label2.Text = "Service is running as :";
		// 
		// label1
		// 
		this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		this.label1.Location = new System.Drawing.Point(12, 9);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(385, 32);
		this.label1.TabIndex = 16;
		this.label1.Text = "Bootstrapper";
		// 
		// label3
		// 
		this.label3.AutoSize = true;
		this.label3.Location = new System.Drawing.Point(40, 221);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(144, 13);
		this.label3.TabIndex = 14;
		this.label3.Text = "User running the Service Box is ";
		// 
		// label4
		// 
		this.label4.AutoSize = true;
		this.label4.Location = new System.Drawing.Point(40, 241);
		this.label4.Name = "label4";
		this.label4.Size = new System.Drawing.Size(316, 13);
		this.label4.TabIndex = 15;
		this.label4.Text = "The Service box has ntdll.dll that indicates the OS is 32/64 bit Windows";
		// 
		// label5
		// 
		this.label5.AutoSize = true;
		this.label5.Location = new System.Drawing.Point(40, 280);
		this.label5.Name = "label5";
		this.label5.Size = new System.Drawing.Size(127, 13);
		this.label5.TabIndex = 51;
		this.label5.Text = "Visual Studio 2012/2013 installed: ";
		// 
		// label6
		// 
		this.label6.AutoSize = true;
		this.label6.Location = new System.Drawing.Point(40, 260);
		this.label6.Name = "label6";
		this.label6.Size = new System.Drawing.Size(150, 13);
		this.label6.TabIndex = 49;
		this.label6.Text = "IIS Web Services Running: ";
		// 
		// picWin32
		// 
		this.picWin32.Image = ImageResources.Green;
		this.picWin32.Location = new System.Drawing.Point(25, 39);
		this.picWin32.Name = "picWin32";
		this.picWin32.Size = new System.Drawing.Size(16, 16);
		this.picWin32.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picWin32.TabIndex = 17;
		this.picWin32.TabStop = false;
		// 
		// picIsAdmin
		// 
		this.picIsAdmin.Image = ImageResources.Green;
		this.picIsAdmin.Location = new System.Drawing.Point(25, 59);
		this.picIsAdmin.Name = "picIsAdmin";
		this.picIsAdmin.Size = new System.Drawing.Size(16, 16);
		this.picIsAdmin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picIsAdmin.TabIndex = 18;
		this.picIsAdmin.TabStop = false;
		// 
		// picIisRunning
		// 
		this.picIisRunning.Image = ImageResources.Green;
		this.picIisRunning.Location = new System.Drawing.Point(25, 79);
		this.picIisRunning.Name = "picIisRunning";
		this.picIisRunning.Size = new System.Drawing.Size(16, 16);
		this.picIisRunning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picIisRunning.TabIndex = 19;
		this.picIisRunning.TabStop = false;
		// 
		// picMsDtcRunning
		// 
		this.picMsDtcRunning.Image = ImageResources.Green;
		this.picMsDtcRunning.Location = new System.Drawing.Point(25, 99);
		this.picMsDtcRunning.Name = "picMsDtcRunning";
		this.picMsDtcRunning.Size = new System.Drawing.Size(16, 16);
		this.picMsDtcRunning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picMsDtcRunning.TabIndex = 20;
		this.picMsDtcRunning.TabStop = false;
		// 
		// picSqlAccess
		// 
		this.picSqlAccess.Image = ImageResources.Red;
		this.picSqlAccess.Location = new System.Drawing.Point(25, 119);
		this.picSqlAccess.Name = "picSqlAccess";
		this.picSqlAccess.Size = new System.Drawing.Size(16, 16);
		this.picSqlAccess.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picSqlAccess.TabIndex = 24;
		this.picSqlAccess.TabStop = false;
		// 
		// picMsaccessMdac
		// 
		this.picMsaccessMdac.Image = ImageResources.Green;
		this.picMsaccessMdac.Location = new System.Drawing.Point(25, 139);
		this.picMsaccessMdac.Name = "picMsaccessMdac";
		this.picMsaccessMdac.Size = new System.Drawing.Size(16, 16);
		this.picMsaccessMdac.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picMsaccessMdac.TabIndex = 25;
		this.picMsaccessMdac.TabStop = false;
		// 
		// picDotnetEnterprise
		// 
		this.picDotnetEnterprise.Image = ImageResources.Green;
		this.picDotnetEnterprise.Location = new System.Drawing.Point(25, 159);
		this.picDotnetEnterprise.Name = "picDotnetEnterprise";
		this.picDotnetEnterprise.Size = new System.Drawing.Size(16, 16);
		this.picDotnetEnterprise.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picDotnetEnterprise.TabIndex = 26;
		this.picDotnetEnterprise.TabStop = false;
		// 
		// picWinnovativeFolder
		// 
		this.picWinnovativeFolder.Image = ImageResources.Green;
		this.picWinnovativeFolder.Location = new System.Drawing.Point(25, 179);
		this.picWinnovativeFolder.Name = "picWinnovativeFolder";
		this.picWinnovativeFolder.Size = new System.Drawing.Size(16, 16);
		this.picWinnovativeFolder.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picWinnovativeFolder.TabIndex = 27;
		this.picWinnovativeFolder.TabStop = false;
		// 
		// picWebMatrix
		// 
		this.picWebMatrix.Image = ImageResources.Green;
		this.picWebMatrix.Location = new System.Drawing.Point(25, 199);
		this.picWebMatrix.Name = "picWebMatrix";
		this.picWebMatrix.Size = new System.Drawing.Size(16, 16);
		this.picWebMatrix.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picWebMatrix.TabIndex = 28;
		this.picWebMatrix.TabStop = false;
		// 
		// picKeyPresent
		// 
		this.picKeyPresent.Image = ImageResources.Red;
		this.picKeyPresent.Location = new System.Drawing.Point(25, 219);
		this.picKeyPresent.Name = "picKeyPresent";
		this.picKeyPresent.Size = new System.Drawing.Size(16, 16);
		this.picKeyPresent.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picKeyPresent.TabIndex = 29;
		this.picKeyPresent.TabStop = false;
		// 
		// picCurrentUserIsAdministrator
		// 
		this.picCurrentUserIsAdministrator.Image = ImageResources.Green;
		this.picCurrentUserIsAdministrator.Location = new System.Drawing.Point(25, 239);
		this.picCurrentUserIsAdministrator.Name = "picCurrentUserIsAdministrator";
		this.picCurrentUserIsAdministrator.Size = new System.Drawing.Size(16, 16);
		this.picCurrentUserIsAdministrator.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picCurrentUserIsAdministrator.TabIndex = 30;
		this.picCurrentUserIsAdministrator.TabStop = false;
		// 
		// picVisualStudio
		// 
		this.picVisualStudio.Image = ImageResources.Green;
		this.picVisualStudio.Location = new System.Drawing.Point(25, 278);
		this.picVisualStudio.Name = "picVisualStudio";
		this.picVisualStudio.Size = new System.Drawing.Size(16, 16);
		this.picVisualStudio.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picVisualStudio.TabIndex = 52;
		this.picVisualStudio.TabStop = false;
		// 
		// picIisWebServices
		// 
		this.picIisWebServices.Image = ImageResources.Green;
		this.picIisWebServices.Location = new System.Drawing.Point(25, 258);
		this.picIisWebServices.Name = "picIisWebServices";
		this.picIisWebServices.Size = new System.Drawing.Size(16, 16);
		this.picIisWebServices.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picIisWebServices.TabIndex = 50;
		this.picIisWebServices.TabStop = false;
		// 
		// RequirementsForm
		// 
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.ClientSize = new System.Drawing.Size(533, 339);
		this.Controls.Add(this.picVisualStudio);
		this.Controls.Add(this.label5);
		this.Controls.Add(this.picIisWebServices);
		this.Controls.Add(this.label6);
		this.Controls.Add(this.picCurrentUserIsAdministrator);
		this.Controls.Add(this.picKeyPresent);
		this.Controls.Add(this.picWebMatrix);
		this.Controls.Add(this.picWinnovativeFolder);
		this.Controls.Add(this.picDotnetEnterprise);
		this.Controls.Add(this.picMsaccessMdac);
		this.Controls.Add(this.picSqlAccess);
		this.Controls.Add(this.picMsDtcRunning);
		this.Controls.Add(this.picIisRunning);
		this.Controls.Add(this.picIsAdmin);
		this.Controls.Add(this.picWin32);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.label4);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.lblOS);
		this.Controls.Add(this.lblLicense);
		this.Controls.Add(this.lblFreeLicense);
		this.Controls.Add(this.lblWebVisualEditor);
		this.Controls.Add(this.lblWeb);
		this.Controls.Add(this.lblAthorEmail);
		this.Controls.Add(this.lblAthor);
		this.Controls.Add(this.lblEditorVersion);
		this.Controls.Add(this.closeBtn);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "About";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Check Bootstrapper";
		this.Load += new System.EventHandler(this.RequirementsForm_Load);
		((System.ComponentModel.ISupportInitialize)(this.picWin32)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picIsAdmin)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picIisRunning)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picMsDtcRunning)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picSqlAccess)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picMsaccessMdac)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picDotnetEnterprise)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picWinnovativeFolder)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picWebMatrix)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picKeyPresent)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picCurrentUserIsAdministrator)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picVisualStudio)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.picIisWebServices)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion

	#region Private methods

	[DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
	private static extern bool IsOS(int os);

	private void RequirementsForm_Load(object sender, EventArgs e)
	{
		SystemChecker systemChecker = new SystemChecker();
		if (systemChecker.GetFirstVersionTier() == 2)
		{
			this.picWin32.Image = ImageResources.Green;
			this.picDotnetEnterprise.Image = ImageResources.Green;
		}
		else
		{
			this.picWin32.Image = ImageResources.Red;
			this.picDotnetEnterprise.Image = ImageResources.Red;
		}
		if (systemChecker.GetSecondVersionTier() == 2)
		{
			this.picIsAdmin.Image = ImageResources.Green;
		}
		else
		{
			this.picIsAdmin.Image = ImageResources.Red;
		}
		if (systemChecker.GetThirdVersionTier() == 2)
		{
			this.picIisRunning.Image = ImageResources.Green;
		}
		else
		{
			this.picIisRunning.Image = ImageResources.Red;
		}
		// Each tier lights one more icon: 0 leaves both red, 1 turns only the first green, and 2
		// turns both green. There is no default case, so any other value would leave both images
		// as they were set before.
		switch (systemChecker.GetFourthVersionTier())
		{
			case 0:
				this.picMsDtcRunning.Image = ImageResources.Red;
				this.picSqlAccess.Image = ImageResources.Red;
				break;
			case 1:
				this.picMsDtcRunning.Image = ImageResources.Green;
				this.picSqlAccess.Image = ImageResources.Red;
				break;
			case 2:
				this.picMsDtcRunning.Image = ImageResources.Green;
				this.picSqlAccess.Image = ImageResources.Green;
				break;
		}
		// True if any one of the probed framework servicing or setup subkeys exists. A missing
		// base key or an exception gives false, and so a red icon.
		if (systemChecker.HasInstalledComponents())
		{
			this.picMsaccessMdac.Image = ImageResources.Green;
		}
		else
		{
			this.picMsaccessMdac.Image = ImageResources.Red;
		}
		if (systemChecker.IsKeyPresent())
		{
			this.picKeyPresent.Image = ImageResources.Green;
		}
		else
		{
			this.picKeyPresent.Image = ImageResources.Red;
		}
	}

	/// <summary>
	/// The button also carries DialogResult.OK, so a caller using ShowDialog gets OK back when the
	/// dialog is closed this way.
	/// </summary>
	private void Close_Click(object sender, EventArgs e)
	{
		Close() ;
	}
	#endregion
}

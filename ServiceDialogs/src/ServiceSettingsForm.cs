/*
 * Lets the user view and change the start mode of the service named by AppConfig.DcService and
 * pick a converter instance number. On load it reads the service's status through
 * ServiceController and its start mode through WMI, and it builds the instance list from the
 * subkeys of a registry settings key. On OK it passes a changed start mode to
 * ServiceConfigurator.SetServiceStartMode and stores the chosen instance. Callers set that
 * instance beforehand and read it back through SetSelectedInstance and GetSelectedInstance.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Windows.Forms;

public sealed partial class ServiceSettingsForm : global::System.Windows.Forms.Form
{
	[DllImport("Netapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "NetGetJoinInformation", SetLastError = true)]
	public static extern int NetGetJoinInformation(string server, out IntPtr domain, out JoinStatus status);

	[DllImport("Netapi32.dll")]
	public static extern int NetApiBufferFree(IntPtr Buffer);

	[DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
	private static extern bool IsOS(int os);

	public ServiceSettingsForm()
	{
		this.InitializeComponent();
	}

	public string GetSelectedInstance()
	{
		return this.selectedInstance;
	}

	public void SetSelectedInstance(string name)
	{
		this.selectedInstance = name;
	}

	private void buttonExit_Click(object sender, global::System.EventArgs e)
	{
		this.Close();
	}

	private void ServiceSettingsForm_Load(object sender, global::System.EventArgs e)
	{
		// Index 1 is the second of the two designer items, the default until the start mode read
		// below replaces the text.
		comboBoxNumOfInstance.SelectedIndex = 1;

		ServiceController[] services = ServiceController.GetServices();
		this.serviceExists = false;
		// The instance combo stays disabled unless the service is found and Stopped: a missing
		// service, a running one, or any pending or paused state all leave it disabled.
		bool keepDisabled = true;
		foreach (ServiceController serviceController in services)
		{
			if (serviceController.ServiceName.Equals(AppConfig.DcService))
			{
				this.serviceExists = true;
				ServiceControllerStatus status = serviceController.Status;
				if (status == ServiceControllerStatus.Running)
				{
					keepDisabled = true;
					break;
				}
				if (status != ServiceControllerStatus.Stopped)
				{
					break;
				}
				keepDisabled = false;
				break;
			}
		}
		// Every controller returned by GetServices is disposed, not just the matching one.
		foreach (ServiceController serviceController in services)
		{
			serviceController.Dispose();
		}
		if (keepDisabled)
		{
			comboBoxStatus.Enabled = false;
		}
		else
		{
			comboBoxStatus.Enabled = true;
		}
		string startMode = QueryServiceProperty(AppConfig.DcService);
		// When the start mode equals this converted string, that string is added as a third item
		// so that setting Text below can select it.
		if (startMode == ActiveConverter.ConvertHexToString("44 45 46 41 55 4C 54"))
		{
			comboBoxNumOfInstance.Items.Add(ActiveConverter.ConvertHexToString("44 45 46 41 55 4C 54"));
		}
		comboBoxNumOfInstance.Text = startMode;
		// The combo may not show the real start mode, so OK changes it only when the user did.
		this.startModeIndex = comboBoxNumOfInstance.SelectedIndex;


		RegistryKey localMachine = global::Microsoft.Win32.Registry.LocalMachine;
		// Each chained OpenSubKey returns null when its key is absent, so a missing key makes this
		// line throw a NullReferenceException.
		string[] subKeyNames = localMachine.OpenSubKey("SOFTWARE").OpenSubKey("Dalmedex Document Converter").OpenSubKey("Settings").OpenSubKey("DcConfig").GetSubKeyNames();
		int instanceCount = 0;
		// Only the count of subkeys matters, not their names. With multiple converters enabled, at
		// most items 1 to 3 are listed, otherwise at most 1 to NumOfConverterInstance; for
		// example, 5 subkeys and a limit of 2 give items 1 and 2.
		foreach (string subKeyName in subKeyNames)
		{
			instanceCount++;
			if (AppConfig.MultiConvEnabled)
			{
				if (instanceCount < 4)
				{
					comboBoxStatus.Items.Add(instanceCount.ToString());
				}
			}
			else if (instanceCount < AppConfig.NumOfConverterInstance + 1)
			{
				comboBoxStatus.Items.Add(instanceCount.ToString());
			}
		}
		// If the stored instance is not among the items, FindStringExact returns -1 and nothing is
		// selected.
		comboBoxStatus.SelectedIndex = this.comboBoxStatus.FindStringExact(this.GetSelectedInstance());
		// The four restart-notice labels are shown only when multiple converters are enabled, and
		// the form is made taller (236 instead of 193) to fit them.
		if (AppConfig.MultiConvEnabled)
		{
			label13.Visible = true;
			label8.Visible = true;
			label9.Visible = true;
			label10.Visible = true;
			this.Size = new global::System.Drawing.Size(325, 236);
			return;
		}
		label13.Visible = false;
		label8.Visible = false;
		label9.Visible = false;
		label10.Visible = false;
		this.Size = new global::System.Drawing.Size(325, 193);
	}

	public static bool IsAdministrator(WindowsIdentity identity)
	{
		return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
	}

	private void inputOnlyNumbersInTextBox(object sender, global::System.Windows.Forms.KeyPressEventArgs e)
	{
		// Control characters such as backspace pass through so editing still works; any other
		// non-digit keystroke is swallowed.
		if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
		{
			e.Handled = true;
		}
	}

	public bool IsServerOperatingSystem()
	{
		return IsOS(29);
	}

	/// <summary>
	/// Returns the StartMode of the first Win32_Service whose Name matches, or an empty string when
	/// none does; a null name is searched as an empty one.
	/// </summary>
	public string QueryServiceProperty(string serviceName)
	{
		// Backslashes and single quotes are escaped for the WQL string literal, so a name like a'b
		// becomes a\'b and cannot end the quoted value early.
		string escapedName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
		string query = "SELECT StartMode FROM Win32_Service WHERE Name='" + escapedName + "'";
		using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(query))
		using (ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
		{
			foreach (ManagementObject managementObject in managementObjectCollection)
			{
				using (managementObject)
				{
					return managementObject["StartMode"].ToString();
				}
			}
		}
		return string.Empty;
	}

	private void buttonOK_Click(object sender, global::System.EventArgs e)
	{
		// Index 0 maps to Manual and any other index to Automatic. If SetServiceStartMode throws,
		// the exception leaves this handler before the instance is stored or the form closes.
		if (serviceExists && comboBoxNumOfInstance.SelectedIndex != this.startModeIndex)
		{
			ServiceStartMode serviceStartMode = ServiceStartMode.Automatic;
			if (comboBoxNumOfInstance.SelectedIndex == 0)
			{
				serviceStartMode = ServiceStartMode.Manual;
			}
			ServiceConfigurator.SetServiceStartMode(AppConfig.DcService, serviceStartMode);
		}
		this.SetSelectedInstance(comboBoxStatus.Text);
		DialogResult = DialogResult.OK;
		this.Close();
	}


	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Load is wired here, so ServiceSettingsForm_Load runs only after all controls exist;
	/// comboBoxNumOfInstance starts with only the items 1 and 2.
	/// </summary>
	private void InitializeComponent()
	{
		global::System.ComponentModel.ComponentResourceManager componentResourceManager = new global::System.ComponentModel.ComponentResourceManager(typeof(ServiceSettingsForm));
		this.buttonExit = new global::System.Windows.Forms.Button();
		this.comboBoxStatus = new global::System.Windows.Forms.ComboBox();
		this.label = new global::System.Windows.Forms.Label();
		this.InstanceLimitTextBox = new global::System.Windows.Forms.TextBox();
		this.label7 = new global::System.Windows.Forms.Label();
		this.buttonOK = new global::System.Windows.Forms.Button();
		this.label10 = new global::System.Windows.Forms.Label();
		this.label11 = new global::System.Windows.Forms.Label();
		this.label13 = new global::System.Windows.Forms.Label();
		this.label12 = new global::System.Windows.Forms.Label();
		this.comboBoxNumOfInstance = new global::System.Windows.Forms.ComboBox();
		this.label8 = new global::System.Windows.Forms.Label();
		this.label9 = new global::System.Windows.Forms.Label();
		this.labelStatus = new global::System.Windows.Forms.Label();
		this.SuspendLayout();

		this.buttonExit.Anchor = (global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right);
		this.buttonExit.Location = new global::System.Drawing.Point(177, 173);
		this.buttonExit.Name = "buttonExit";
		this.buttonExit.Size = new global::System.Drawing.Size(75, 23);
		this.buttonExit.TabIndex = 1;
		this.buttonExit.Text = "Close";
		this.buttonExit.UseVisualStyleBackColor = true;
		this.buttonExit.Click += new global::System.EventHandler(this.buttonExit_Click);

		this.label.AutoSize = true;
		this.label.Location = new global::System.Drawing.Point(12, 20);
		this.label.Name = "label";
		this.label.Size = new global::System.Drawing.Size(138, 13);
		this.label.TabIndex = 42;
		this.label.Text = "Number of Converters:";
		this.comboBoxNumOfInstance.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxNumOfInstance.FormattingEnabled = true;
		this.comboBoxNumOfInstance.Items.AddRange(new object[]
		{
			"1",
			"2"
		});
		this.comboBoxNumOfInstance.Location = new global::System.Drawing.Point(157, 17);
		this.comboBoxNumOfInstance.Name = "comboBoxNumOfInstance";
		this.comboBoxNumOfInstance.Size = new global::System.Drawing.Size(80, 21);
		this.comboBoxNumOfInstance.TabIndex = 43;

        this.InstanceLimitTextBox.Location = new global::System.Drawing.Point(157, 47);
        this.InstanceLimitTextBox.MaxLength = 3;
        this.InstanceLimitTextBox.Name = "textBoxInitCounter";
        this.InstanceLimitTextBox.Size = new global::System.Drawing.Size(49, 20);
        this.InstanceLimitTextBox.TabIndex = 45;
        this.InstanceLimitTextBox.KeyPress += new global::System.Windows.Forms.KeyPressEventHandler(this.inputOnlyNumbersInTextBox);

        this.label7.AutoSize = true;
        this.label7.Location = new global::System.Drawing.Point(12, 50);
        this.label7.Name = "label7";
        this.label7.Size = new global::System.Drawing.Size(74, 13);
        this.label7.TabIndex = 44;
        this.label7.Text = "Concurrency :";

        this.label11.AutoSize = true;
        this.label11.Location = new global::System.Drawing.Point(207, 50);
        this.label11.Name = "label11";
        this.label11.Size = new global::System.Drawing.Size(49, 13);
        this.label11.TabIndex = 46;
        this.label11.Text = "Number";

        this.buttonOK.Anchor = (global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left);
        this.buttonOK.Location = new global::System.Drawing.Point(58, 173);
        this.buttonOK.Name = "buttonOK";
        this.buttonOK.Size = new global::System.Drawing.Size(75, 23);
        this.buttonOK.TabIndex = 47;
        this.buttonOK.Text = "OK";
        this.buttonOK.UseVisualStyleBackColor = true;
        this.buttonOK.Click += new global::System.EventHandler(this.buttonOK_Click);

        this.label12.AutoSize = true;
        this.label12.Location = new global::System.Drawing.Point(12, 80);
        this.label12.Name = "label12";
        this.label12.Size = new global::System.Drawing.Size(145, 13);
        this.label12.TabIndex = 48;
        this.label12.Text = "Document Converter service :";

        this.comboBoxStatus.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBoxStatus.FormattingEnabled = true;
        this.comboBoxStatus.Location = new global::System.Drawing.Point(157, 77);
        this.comboBoxStatus.Name = "comboBoxStatus";
        this.comboBoxStatus.Size = new global::System.Drawing.Size(80, 21);
        this.comboBoxStatus.TabIndex = 49;

        this.label8.AutoSize = true;
        this.label8.Location = new global::System.Drawing.Point(12, 130);
        this.label8.Name = "label8";
        this.label8.Size = new global::System.Drawing.Size(137, 13);
        this.label8.TabIndex = 50;
        this.label8.Text = "Restart service Starting in :";
        this.label9.AutoSize = true;
        this.label9.ForeColor = global::System.Drawing.Color.FromArgb(192, 0, 0);
        this.label9.Location = new global::System.Drawing.Point(147, 130);
        this.label9.Name = "label9";
        this.label9.Size = new global::System.Drawing.Size(59, 13);
        this.label9.TabIndex = 51;
        this.label9.Text = "5 minutes";
        this.label10.AutoSize = true;
        this.label10.Location = new global::System.Drawing.Point(203, 130);
        this.label10.Name = "label10";
        this.label10.Size = new global::System.Drawing.Size(102, 13);
        this.label10.TabIndex = 52;
        this.label10.Text = "after config change";
        this.label13.AutoSize = true;
        this.label13.Location = new global::System.Drawing.Point(12, 145);
        this.label13.Name = "label11";
        this.label13.Size = new global::System.Drawing.Size(162, 13);
        this.label13.TabIndex = 53;
        this.label13.Text = "Format converter service wait for";
        this.labelStatus.AutoSize = true;
        this.labelStatus.Location = new global::System.Drawing.Point(12, 105);
        this.labelStatus.Name = "labelStatus";
        this.labelStatus.Size = new global::System.Drawing.Size(215, 13);
        this.labelStatus.TabIndex = 55;
        this.labelStatus.Text = "Format converter service wait for projects :";
        this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new global::System.Drawing.Size(319, 208);
        this.Controls.Add(this.labelStatus);
        this.Controls.Add(this.label13);
        this.Controls.Add(this.label10);
        this.Controls.Add(this.label9);
        this.Controls.Add(this.label8);
        this.Controls.Add(this.comboBoxStatus);
        this.Controls.Add(this.label12);
        this.Controls.Add(this.buttonOK);
        this.Controls.Add(this.label11);
        this.Controls.Add(this.InstanceLimitTextBox);
        this.Controls.Add(this.label7);
        this.Controls.Add(this.comboBoxNumOfInstance);
        this.Controls.Add(this.label);
        this.Controls.Add(this.buttonExit);
        this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Icon = ((global::System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon"));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "DCConfigForm";
        this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Document Converter Projects";
        this.Load += new global::System.EventHandler(this.ServiceSettingsForm_Load);
        this.ResumeLayout(false);
        this.PerformLayout();
	}

	private volatile string selectedInstance;
	/// <summary>
	/// Set during Load and read by buttonOK_Click, so the start mode is changed only for a service
	/// that existed when the form opened.
	/// </summary>
	private bool serviceExists;
	/// <summary>
	/// Index of the start mode combo right after Load, compared on OK to detect a user change.
	/// </summary>
	private int startModeIndex;
	private global::System.ComponentModel.IContainer components;
	private global::System.Windows.Forms.Button buttonExit;
	private global::System.Windows.Forms.Label label;
	private global::System.Windows.Forms.ComboBox comboBoxNumOfInstance;
	private global::System.Windows.Forms.Label label7;
	public global::System.Windows.Forms.TextBox InstanceLimitTextBox;
	private global::System.Windows.Forms.Label label11;
	private global::System.Windows.Forms.Button buttonOK;
	private global::System.Windows.Forms.Label label12;
	private global::System.Windows.Forms.ComboBox comboBoxStatus;
	private global::System.Windows.Forms.Label label8;
	private global::System.Windows.Forms.Label label9;
	private global::System.Windows.Forms.Label label10;
	private global::System.Windows.Forms.Label label13;
	private global::System.Windows.Forms.Label labelStatus;
}

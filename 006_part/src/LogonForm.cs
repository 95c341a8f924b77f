using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// This is the form for entering the server and account logon.
/// </summary>
public sealed partial class LogonForm : System.Windows.Forms.Form
{
    private System.ComponentModel.IContainer components;
    private Label label1;
    private Label label2;
    private Label label3;
    private TextBox textBox1;
    private TextBox textBox2;
    private TextBox textBox3;
    private Button cmdOk;
    private Button cmdCancel;
    private Label label4;
    public string Server;
    public string Username;
    public string Password;

    public LogonForm()
    {
        // Fields start empty rather than null so callers can read them even if the dialog is
        // cancelled.
        Server = string.Empty;
        Username = string.Empty;
        Password = string.Empty;
        InitializeComponent();

        // Defaults to Cancel so closing the window without pressing OK reports Cancel.
        DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}

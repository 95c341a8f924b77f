using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// This is the form for entering the To, Cc and Bcc recipients.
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
    public string To;
    public string Cc;
    public string Bcc;

    public LogonForm()
    {
        // Fields start empty rather than null so callers can read them even if the dialog is
        // cancelled.
        To = string.Empty;
        Cc = string.Empty;
        Bcc = string.Empty;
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

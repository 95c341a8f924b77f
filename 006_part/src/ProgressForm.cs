using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using SevenZip;

public sealed partial class ProgressForm : System.Windows.Forms.Form
{
    private ManualResetEvent objCancelEvent;
    private System.ComponentModel.IContainer components;
    private ProgressBar progressBar1;
    public ProgressForm(ManualResetEvent cancelEvent)
    {
        InitializeComponent();
        // Shared with the sender; setting it signals a cancel request to whoever waits on it.
        objCancelEvent = cancelEvent;
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}

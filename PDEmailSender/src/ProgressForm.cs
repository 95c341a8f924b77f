using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using SevenZip;

public sealed partial class ProgressForm : System.Windows.Forms.Form
{
    private ManualResetEvent objShownEvent;
    private System.ComponentModel.IContainer components;
    private ProgressBar progressBar1;
    public ProgressForm(ManualResetEvent shownEvent)
    {
        InitializeComponent();
        // Shared with the sender; the form sets it once shown, so whoever closes the form knows
        // that the window exists.
        objShownEvent = shownEvent;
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

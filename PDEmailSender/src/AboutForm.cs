/*
 * A sealed about dialog: the constructor builds its controls through InitializeComponent, and
 * Dispose releases the components container before letting the base form release the rest.
 */
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// This is the about form.
/// </summary>
public sealed partial class AboutForm : System.Windows.Forms.Form
{
    private System.ComponentModel.IContainer components;
    private Button btnOk;
    private GroupBox groupBox1;
    private Label label1;
    private Label label2;
    private Label label3;
    private Label label4;
    private Label label5;
    private Label label6;
    private Label label7;
    private Label label8;
    private Label label9;
    private Label label10;
    private Label label11;
    private Label label12;
    private PictureBox pictureBox1;
    public AboutForm()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        // The container is released only on an explicit Dispose; when disposing is false, only the
        // base form's cleanup runs.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}

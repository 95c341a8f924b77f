/*
 * Holds the main window's controls, plus an asynchronous SMTP sender and the event data it
 * reports. A caller fills SmtpMailSender's public fields, adds recipients and attachments to its
 * single MailMessage, then calls Send. Send copies the fields into the message, configures the
 * SmtpClient and starts SendAsync. When the mail library finishes, OnSendCompleted wraps the
 * result and the recipient lists in MailSentEventArgs and calls the handlers registered through
 * AddSentHandler. The attachments are disposed both when Send fails to start and when the send
 * completes, so their files are released either way.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Net.Mail;
using SevenZip;

public sealed partial class MainForm : System.Windows.Forms.Form
{
    private System.ComponentModel.IContainer components;
    private Label label1;
    private TextBox txtTo;
    private Label label2;
    private TextBox txtCc;
    private Label label3;
    private TextBox txtBcc;
    private TextBox txtSubject;
    private TextBox txtBody;
    private Label label4;
    private Label label5;
    private ComboBox cmbPriority;
    private TextBox txtAttachment;
    private Label label6;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem toolStripMenuItem1;
    private ToolStripMenuItem toolStripMenuItem2;
    private ToolStripMenuItem toolStripMenuItem3;
    private ToolStripMenuItem toolStripMenuItem4;
    private ToolStripMenuItem toolStripMenuItem5;
    private ToolStripMenuItem toolStripMenuItem6;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem toolStripMenuItem7;
    private ToolStripMenuItem toolStripMenuItem8;
    private ToolStripMenuItem toolStripMenuItem9;
    private ToolStripMenuItem toolStripMenuItem10;
    private ToolStripMenuItem toolStripMenuItem11;
    private ToolStripMenuItem toolStripMenuItem12;
    private ToolStripMenuItem toolStripMenuItem13;
    private ToolStrip toolStrip1;
    private ToolStripButton toolStripButton1;
    private ToolStripLabel toolStripLabel1;
    private ToolStripComboBox emailTemplateDropDown;
    private ToolStripButton btnRefreshEmailTemplates;
    private ToolStripButton saveAsTemplate;
    private ToolStripMenuItem toolStripMenuItem14;
    private System.Windows.Forms.Timer timerMAPILong;
    private ToolStripButton toolStripButton2;
    public MainForm()
    {
        InitializeComponent();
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
#region "MailSentEventArgs"

/// <summary>
/// Event data pairing the mail library's completion result with the To, Cc and Bcc lists as text,
/// taken when the send finished.
/// </summary>
public sealed class MailSentEventArgs : EventArgs
{
    private AsyncCompletedEventArgs objAsync;
    private string strTo;
    private string strCC;
    private string strBcc;

    public MailSentEventArgs(AsyncCompletedEventArgs e,
      string To, string CC, string Bcc)
    {
        objAsync = e;
        strTo = To;
        strCC = CC;
        strBcc = Bcc;
    }
    public AsyncCompletedEventArgs GetCompletedArgs()
    {
        return objAsync;
    }
    public string GetAllRecipients()
    {
        string strMsg = string.Empty;
        if (strTo.Length > 0)
        {
            strMsg += strTo;
        }
        if (strCC.Length > 0)
        {
            if (strMsg.Length > 0) { strMsg += ", "; }
            strMsg += strCC;
        }
        if (strBcc.Length > 0)
        {
            if (strMsg.Length > 0) { strMsg += ", "; }
            strMsg += strBcc;
        }

        return strMsg;

    }
}
#endregion

#region "SmtpMailSender"
internal sealed class SmtpMailSender
{
    private MailMessage objMsg;
    public SmtpClient Client;
    public string ErrorMessage;
    public string Host;
    public int Port;
    public string ReplyTo;
    public string FromName;
    public string FromAddress;
    public string Subject;
    public string Body;
    public int Priority;
    public string Username;
    public string Password;
    public bool EnableSsl;
    public SmtpMailSender()
    {
        objMsg = new MailMessage();
        Client = new SmtpClient();
    }

    /// <summary>
    /// The delegate chain that OnSendCompleted invokes; it changes only through the two methods
    /// below.
    /// </summary>
    private CompletedHandler OnSentEvent;
    /// <summary>
    /// Adds a handler without a lock: it reads the current chain, builds the combined chain, and
    /// swaps it in only if no other thread changed the field meanwhile, retrying otherwise.
    /// </summary>
    public void AddSentHandler(CompletedHandler e)
    {
        CompletedHandler _handler;
        CompletedHandler _newHandler;
        do
        {
            _handler = OnSentEvent;
            _newHandler = (CompletedHandler)System.Delegate.Combine(_handler, e);
        } while (System.Threading.Interlocked.CompareExchange(ref OnSentEvent, _newHandler, _handler) != _handler);
    }

    /// <summary>
    /// Removes a handler with the same retry loop as AddSentHandler; removing one that was never
    /// added leaves the chain unchanged.
    /// </summary>
    public void RemoveSentHandler(CompletedHandler e)
    {
        CompletedHandler _handler;
        CompletedHandler _newHandler;
        do
        {
            _handler = OnSentEvent;
            _newHandler = (CompletedHandler)System.Delegate.Remove(_handler, e);
        } while (System.Threading.Interlocked.CompareExchange(ref OnSentEvent, _newHandler, _handler) != _handler);

    }

    ~SmtpMailSender()
    {
        objMsg = null;
        Client = null;
    }

    /// <summary>
    /// Returns false instead of throwing when MailAddress rejects the text, so a caller can add a
    /// list entry by entry and report the bad ones; the overloads below do the same for a display
    /// name and for Cc and Bcc.
    /// </summary>
    public bool AddTo(string email)
    {
        try
        {
            objMsg.To.Add(new MailAddress(email, string.Empty));
        }
        catch
        {
            return false;
        }
        return true;
    }

    public bool AddTo(string email, string fullname)
    {
        try
        {
            objMsg.To.Add(new MailAddress(email, fullname));
        }
        catch
        {
            return false;
        }
        return true;
    }

    public bool AddCc(string email)
    {
        try
        {
            objMsg.CC.Add(new MailAddress(email, string.Empty));
        }
        catch
        {
            return false;
        }
        return true;
    }

    public bool AddCc(string email, string fullname)
    {
        try
        {
            objMsg.CC.Add(new MailAddress(email, fullname));
        }
        catch
        {
            return false;
        }
        return true;
    }

    public bool AddBcc(string email)
    {
        try
        {
            objMsg.Bcc.Add(new MailAddress(email, string.Empty));
        }
        catch
        {
            return false;
        }
        return true;
    }

    public bool AddBcc(string email, string fullname)
    {
        try
        {
            objMsg.Bcc.Add(new MailAddress(email, fullname));
        }
        catch
        {
            return false;
        }
        return true;

    }
    /// <summary>
    /// Checks existence first so that a missing file gets its own message; ErrorMessage is set only
    /// on failure and is never cleared on success.
    /// </summary>
    public bool AddAttachment(string fileName)
    {
        if (!File.Exists(fileName))
        {
            ErrorMessage = "File '" + fileName + "' does not exist.";
            return false;
        }
        try
        {
            objMsg.Attachments.Add(new Attachment(fileName));
        }
        catch
        {
            ErrorMessage = "Unable to attach file '" + fileName + "'";
            return false;
        }
        return true;
    }

    /// <summary>
    /// True means the send was started, not delivered; the outcome arrives later through
    /// OnSendCompleted. Every field must be set before the call, since they are copied into the
    /// message only here.
    /// </summary>
    public bool Send()
    {
        try
        {
            objMsg.From = new MailAddress(FromAddress, FromName);
            objMsg.Subject = Subject;
            objMsg.Body = Body;
            // A body is sent as HTML only if it contains "<html" or "<HTML"; any other casing,
            // such as "<Html", leaves it as plain text.
            objMsg.IsBodyHtml = (((Body.IndexOf("<html") != -1) | (Body.IndexOf("<HTML") != -1)));
            // Maps the priority: 1 gives Normal, 2 gives High, and any other value, such as 0 or
            // 5, gives Low.
            MailPriority _priority = MailPriority.Low;
            if (Priority == 1)
            {
                _priority = MailPriority.Normal;
            }
            if (Priority == 2)
            {
                _priority = MailPriority.High;
            }
            objMsg.Priority = _priority;

            Client.Host = Host;
            Client.Port = Port;
            Client.EnableSsl = EnableSsl;
            Client.Credentials = new System.Net.NetworkCredential(Username, Password);
            // 20000 milliseconds, that is 20 seconds.
            Client.Timeout = 20000;
            Client.SendCompleted += new SendCompletedEventHandler(OnSendCompleted);
            // The message is passed as the user state so that the completion handler gets it back
            // from e.UserState.
            Client.SendAsync(objMsg, objMsg);
            return true;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            // The message never left, so its attachments are disposed here to release their files;
            // ErrorMessage keeps the exception text.
            this.objMsg.Attachments.Dispose();
            return false;
        }
    }

    /// <summary>
    /// Asks the client to stop a pending SendAsync; the completion handler still runs, with the
    /// result marked as cancelled.
    /// </summary>
    public void CancelSend()
    {
        this.Client.SendAsyncCancel();
    }
    public void OnSendCompleted(object sender, AsyncCompletedEventArgs e)
    {
        MailMessage objMsg = (MailMessage)e.UserState;
        // The recipient lists are read as text before the attachments are disposed.
        MailSentEventArgs _args = new MailSentEventArgs(e, objMsg.To.ToString(), objMsg.CC.ToString(), objMsg.Bcc.ToString());
        objMsg = null;
        this.objMsg.Attachments.Dispose();
        // The chain is invoked directly, so a handler has to be added before a send completes.
        OnSentEvent(this, _args);
    }
}
#endregion

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#region "MAPI"

/// <summary>
/// Wrapper of Microsoft Simple MAPI library.
/// MAPI (Messaging Application Programming Interface) is a library
/// that resides in a DLL (MAPI32.DLL) and provides email functionality
/// for MAPI compliant email applications a Microsoft Outlook.
/// </summary>
internal sealed class MapiSession
{
    private int lastResult;

    /// <summary>
    /// Indexed by the MAPI return code, so entry n describes code n; codes above 26 fall outside
    /// the array.
    /// </summary>
    private readonly string[] MapiErrors = new string[] {
    "OK [0]",
    "User abort [1]","General MAPI failure [2]", "MAPI login failure [3]",
    "Disk full [4]","Insufficient memory [5]","Access denied [6]",
    "-unknown- [7]","Too many sessions [8]","Too many files were specified [9]",
    "Too many recipients were specified [10]","A specified attachment was not found [11]",
    "Attachment open failure [12]","Attachment write failure [13]",
    "Unknown recipient [14]","Bad recipient type [15]","No messages [16]",
    "Invalid message [17]","Text too large [18]","Invalid session [19]",
    "Type not supported [20]","A recipient was specified ambiguously [21]",
    "Message in use [22]","Network failure [23]","Invalid edit fields [24]",
    "Invalid recipients [25]","Not supported [26]"
    };
    /// <summary>
    /// Per-message recipient and attachment lists; they are gathered here before being handed to
    /// MAPISendMail.
    /// </summary>
    private List<WelroMex.MapiRecipDesc> recips = new List<WelroMex.MapiRecipDesc>();
    private List<string> files = new List<string>();

    private const int MAPI_LOGON_UI = 0x00000001;
    private const int MAPI_DIALOG = 0x00000008;
    private const int MAPI_TO = 1;
    private const int MAPI_CC = 2;
    private const int MAPI_BCC = 3;

    /// <summary>
    /// Constructs the instance of the MAPI session.
    /// </summary>
    public MapiSession()
    { }

    /// <summary>
    /// True when Simple MAPI can be loaded and initialized.
    /// </summary>
    public bool IsAvailable()
    {
        try
        {
            if (MAPIInitialize(IntPtr.Zero) != 0)
                return false;
            MAPIUninitialize();
            return true;
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Adds a To recipient.
    /// </summary>
    public void AddTo(string address)
    {
        AddRecipient(address, MAPI_TO);
    }

    /// <summary>
    /// Adds a Cc recipient.
    /// </summary>
    public void AddCc(string address)
    {
        AddRecipient(address, MAPI_CC);
    }

    /// <summary>
    /// Adds a Bcc recipient.
    /// </summary>
    public void AddBcc(string address)
    {
        AddRecipient(address, MAPI_BCC);
    }

    /// <summary>
    /// Adds an attachment by its full path.
    /// </summary>
    public void AddAttachment(string path)
    {
        files.Add(path);
    }

    /// <summary>
    /// Hands the message to the mail program, which shows it in its own window.
    /// </summary>
    public int SendMailWithDialog(string subject, string text)
    {
        return SendMail(subject, text, MAPI_LOGON_UI | MAPI_DIALOG);
    }

    /// <summary>
    /// Sends the message through the mail program without showing it.
    /// </summary>
    public int SendMailSilently(string subject, string text)
    {
        return SendMail(subject, text, MAPI_LOGON_UI);
    }

    /// <summary>
    /// The text of the last MAPI return code.
    /// </summary>
    public string GetLastErrorText()
    {
        return MapiErrors[lastResult];
    }

    private void AddRecipient(string address, int recipClass)
    {
        WelroMex.MapiRecipDesc recip = new WelroMex.MapiRecipDesc();
        recip.RecipClass = recipClass;
        recip.Name = address;
        recip.Address = "SMTP:" + address;
        recips.Add(recip);
    }

    private int SendMail(string subject, string text, int flags)
    {
        List<WelroMex.MapiFileDesc> fileDescs = files.ConvertAll(path => new WelroMex.MapiFileDesc { Position = -1, PathName = path });
        MapiMessage message = new MapiMessage();
        message.Subject = subject;
        message.NoteText = text;
        message.RecipientCount = recips.Count;
        message.Recipients = AllocArray(recips);
        message.FileCount = fileDescs.Count;
        message.Files = AllocArray(fileDescs);
        try
        {
            lastResult = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, flags, 0);
        }
        finally
        {
            FreeArray<WelroMex.MapiRecipDesc>(message.Recipients, recips.Count);
            FreeArray<WelroMex.MapiFileDesc>(message.Files, fileDescs.Count);
        }
        return lastResult;
    }

    /// <summary>
    /// Lays the structures out one after another in unmanaged memory, as MAPISendMail reads them.
    /// </summary>
    private static IntPtr AllocArray<T>(List<T> items)
    {
        if (items.Count == 0)
            return IntPtr.Zero;
        int size = Marshal.SizeOf(typeof(T));
        IntPtr block = Marshal.AllocHGlobal(size * items.Count);
        for (int i = 0; i < items.Count; i++)
        {
            Marshal.StructureToPtr(items[i], new IntPtr(block.ToInt64() + i * size), false);
        }
        return block;
    }

    private static void FreeArray<T>(IntPtr block, int count)
    {
        if (block == IntPtr.Zero)
            return;
        int size = Marshal.SizeOf(typeof(T));
        for (int i = 0; i < count; i++)
        {
            Marshal.DestroyStructure(new IntPtr(block.ToInt64() + i * size), typeof(T));
        }
        Marshal.FreeHGlobal(block);
    }

    #region "Message"

    /// <summary>
    /// The message is marshalled as a sequential ANSI structure; Recipients and Files are raw
    /// pointers the caller must fill and keep alive for the call.
    /// </summary>
    [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
    static extern int MAPISendMail(IntPtr sessionHandle,
                                  IntPtr hwnd,
                                  MapiMessage message,
                                  int flg, int rsv);
    #endregion

    #region "Logon, Initialize, Uninitialize"

    [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
    static extern int MAPIInitialize(IntPtr lpMapiInit);
    [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
    static extern void MAPIUninitialize();
    /// <summary>
    /// On success the session handle is written back through the ref parameter and is then passed
    /// to MAPISendMail.
    /// </summary>
    [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
    static extern int MAPILogon(
        IntPtr hwnd, string prf, string pw, int flg, int rsv, ref IntPtr sessionHandle);
    #endregion
}
#endregion

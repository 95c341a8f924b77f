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

    /// <summary>
    /// Constructs the instance of the MAPI session.
    /// </summary>
    public MapiSession()
    { }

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

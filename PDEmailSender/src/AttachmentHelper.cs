using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using SevenZip;

internal sealed class AttachmentHelper
{
    /// <summary>
    /// The program's log, in the user's temporary folder.
    /// </summary>
    private static readonly string LogFilePath = Path.Combine(Path.GetTempPath(), "PDEmailSender.log");

    public AttachmentHelper()
    {
    }

    /// <summary>
    /// Appends a dated line to the program's log; a failed write is ignored.
    /// </summary>
    public static void WriteLog(string message)
    {
        try
        {
            File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
        catch
        {
        }
    }

    /// <summary>
    /// True when the file exists.
    /// </summary>
    public static bool FileExists(string path)
    {
        return File.Exists(path);
    }

    /// <summary>
    /// True when the folder exists.
    /// </summary>
    public static bool DirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    /// <summary>
    /// True when every ';'-separated, non-blank entry of the list is a valid address; an empty
    /// list passes. The two flags are kept as the callers pass them; the check does not use them.
    /// </summary>
    public static bool IsValidEmailList(string list, bool optionA, bool optionB)
    {
        foreach (string entry in list.Split(';'))
        {
            if (entry.Trim().Length != 0 && !IsValidEmail(entry.Trim()))
                return false;
        }
        return true;
    }

    /// <summary>
    /// True when the text is one well-formed e-mail address and nothing else.
    /// </summary>
    public static bool IsValidEmail(string email)
    {
        try
        {
            return new MailAddress(email).Address == email;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// First step back from the stored SMTP password: the stored Base64 text of the password
    /// protected for the current user (DPAPI) gives the Base64 text of the plain password.
    /// </summary>
    public static string UnprotectPassword(string storedPassword)
    {
        if (storedPassword.Length == 0)
            return string.Empty;
        byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(storedPassword), null, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(plain);
    }

    /// <summary>
    /// Second step: the Base64 text of the plain password gives the password.
    /// </summary>
    public static string DecodePassword(string encodedPassword)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(encodedPassword));
    }

    /// <summary>
    /// The inverse of UnprotectPassword and DecodePassword, as SetupForm stores a password.
    /// </summary>
    public static string ProtectPassword(string password)
    {
        byte[] protectedPassword = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(protectedPassword);
    }

    /// <summary>
    /// Opens the folder that holds an existing file; nothing for an empty path, and a failure to
    /// open it is ignored.
    /// </summary>
    public static void OpenContainingFolder(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return;
        try
        {
            Process.Start(Path.GetDirectoryName(path));
        }
        catch
        {
        }
    }
}

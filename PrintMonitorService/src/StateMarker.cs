using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The SMTP password kept encrypted in the settings INI: protected with DPAPI for the machine, as
/// a service that runs under its own account reads it, and kept as Base64 text.
/// </summary>
internal sealed class StateMarker
{
    /// <summary>
    /// With bDecrypt, the INI's text back to the password; otherwise the password to the INI's
    /// text.
    /// </summary>
    public string ConvertPassword(string strText, bool bDecrypt)
    {
        if (bDecrypt)
        {
            byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(strText), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(plain);
        }
        byte[] encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(strText), null, DataProtectionScope.LocalMachine);
        return Convert.ToBase64String(encrypted);
    }
}

using System.Net.Mail;

/// <summary>
/// Checks the notification addresses read from the settings INI.
/// </summary>
internal sealed class AddressValidator
{
    /// <summary>
    /// True when the text is one well-formed e-mail address and nothing else.
    /// </summary>
    public bool IsValid(string strAddress)
    {
        try
        {
            return new MailAddress(strAddress).Address == strAddress;
        }
        catch
        {
            return false;
        }
    }
}

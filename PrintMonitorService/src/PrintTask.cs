using Microsoft.Win32;

/// <summary>
/// One status update of the service, run on its own thread (ReportStatus): the text becomes the
/// service's current status, kept beside its other status values in the registry.
/// </summary>
internal sealed class PrintTask
{
    private string strStatusText;
    private string strServiceName;

    public void SetStatusText(string strText)
    {
        strStatusText = strText;
    }

    public void SetServiceName(string strName)
    {
        strServiceName = strName;
    }

    /// <summary>
    /// Thread body. Like setStatus, a missing key or any error is ignored.
    /// </summary>
    public void Run()
    {
        try
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(ResourceLookup.et(-1876001100) + strServiceName, true);
            if (rk != null)
            {
                rk.SetValue(ResourceLookup.et(-1876001264), strStatusText, RegistryValueKind.String);
                rk.Close();
            }
        }
        catch
        {
        }
    }
}

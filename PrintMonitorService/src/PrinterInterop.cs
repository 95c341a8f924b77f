using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// The print job of one file, made per file by the monitor loop, which hands on the paths and
/// options through the setters and runs Run on a thread of its own. The job prints the
/// file on its printer, keeps a copy in the backup folder, moves the file to the success or the
/// error folder, and always gives its printer back to the pool.
/// </summary>
internal sealed class PrinterInterop
{
    [DllImport("BiAutoPrintx.dll", CharSet = CharSet.Unicode)]
    private static extern bool BIAPInitialize();

    [DllImport("BiAutoPrintx.dll", CharSet = CharSet.Unicode)]
    private static extern bool BIAPUnInitialize();

    [DllImport("BiAutoPrintx.dll", CharSet = CharSet.Unicode)]
    private static extern bool BIAPStartPrintingExW(string szPrinter, string szFileName, int OutPutMode, string OutputFileName);

    [DllImport("BiAutoPrintx.dll", CharSet = CharSet.Unicode)]
    private static extern bool BIAPEndPrinting();

    [DllImport("BiAutoPrintx.dll", CharSet = CharSet.Unicode)]
    private static extern short BIAPGetLastError();

    [DllImport("BiAutoPrintx.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr BIAPGetErrorStringW(int nErrorCode);

    private readonly PrintMonitorService service;
    private string strBackupPath;
    private string strErrPath;
    private string strSuccessPath;
    private string strPrinter;
    private string strFilePath;
    private int iCopies;
    private string strWatchedPath;
    // Values the service hands on that the job itself does not need (it logs through the service);
    // the flags' meaning is told only by the service's hidden strings, so they get no use here.
    private string strLogFilePath;
    private bool bHasDefaultProfile;
    private string strServiceName;
    private int iPrintOption;
    private bool bSubDirOptionB;
    private bool bFolderOption;
    private bool bSubDirOptionA;
    private bool bPrintOptionA;
    private bool bPrintOptionB;

    public PrinterInterop(PrintMonitorService owner)
    {
        service = owner;
    }

    public void SetBackupFolder(string strPath) { strBackupPath = strPath; }
    public void SetErrorFolder(string strPath) { strErrPath = strPath; }
    public void SetSuccessFolder(string strPath) { strSuccessPath = strPath; }
    public void SetPrinter(string strName) { strPrinter = strName; }
    public void SetLogFile(string strPath) { strLogFilePath = strPath; }
    public void SetFile(string strPath) { strFilePath = strPath; }
    public void SetCopies(int iCount) { iCopies = iCount; }
    public void SetHasDefaultProfile(bool bValue) { bHasDefaultProfile = bValue; }
    public void SetServiceName(string strName) { strServiceName = strName; }
    public void SetSubDirOptionB(bool bValue) { bSubDirOptionB = bValue; }
    public void SetFolderOption(bool bValue) { bFolderOption = bValue; }
    public void SetWatchedFolder(string strPath) { strWatchedPath = strPath; }
    public void SetSubDirOptionA(bool bValue) { bSubDirOptionA = bValue; }
    public void SetPrintOption(int iValue) { iPrintOption = iValue; }
    public void SetPrintOptionA(bool bValue) { bPrintOptionA = bValue; }
    public void SetPrintOptionB(bool bValue) { bPrintOptionB = bValue; }

    /// <summary>
    /// Thread body of the job.
    /// </summary>
    public void Run()
    {
        try
        {
            string strError;
            try
            {
                strError = Print();
            }
            catch (Exception ex)
            {
                // The print library could not be used at all: a failed print too.
                strError = ex.Message;
            }
            File.Copy(strFilePath, TargetPath(strBackupPath), true);
            if (strError == null)
            {
                MoveTo(strSuccessPath);
            }
            else
            {
                MoveTo(strErrPath);
                Report(strError + "; " + strFilePath);
            }
        }
        catch (Exception ex)
        {
            Report(ex.Message + "; " + strFilePath);
        }
        finally
        {
            lock (service.PrinterNames)
            {
                service.PrinterNames.Add(strPrinter);
            }
        }
    }

    /// <summary>
    /// Prints the file as many times as copies asks (at least once), with the printer's own
    /// settings: mode 0 and no output file. Returns null, or the library's error code and text.
    /// </summary>
    private string Print()
    {
        if (!BIAPInitialize())
        {
            return LastError();
        }
        try
        {
            for (int i = 0; i < Math.Max(iCopies, 1); i++)
            {
                if (!BIAPStartPrintingExW(strPrinter, strFilePath, 0, string.Empty) || !BIAPEndPrinting())
                {
                    return LastError();
                }
            }
            return null;
        }
        finally
        {
            BIAPUnInitialize();
        }
    }

    private static string LastError()
    {
        short iError = BIAPGetLastError();
        return "Error " + iError + ": " + Marshal.PtrToStringUni(BIAPGetErrorStringW(iError));
    }

    /// <summary>
    /// The file's place under a result folder: a file from a sub-folder of the watched folder
    /// keeps that sub-folder below it.
    /// </summary>
    private string TargetPath(string strFolder)
    {
        string strDirectory = Path.GetDirectoryName(strFilePath);
        string strRelative = string.Empty;
        if (strDirectory.StartsWith(strWatchedPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        {
            strRelative = strDirectory.Substring(strWatchedPath.Length + 1);
        }
        string strTarget = Path.Combine(strFolder, strRelative);
        service.EnsureDirectoryExists(strTarget);
        return Path.Combine(strTarget, Path.GetFileName(strFilePath));
    }

    private void MoveTo(string strFolder)
    {
        string strTarget = TargetPath(strFolder);
        if (File.Exists(strTarget))
        {
            File.Delete(strTarget);
        }
        File.Move(strFilePath, strTarget);
    }

    private void Report(string strMessage)
    {
        service.WriteLog(strMessage);
        lock (service.PendingLog)
        {
            service.PendingLog.Append(strMessage + Environment.NewLine);
        }
    }
}

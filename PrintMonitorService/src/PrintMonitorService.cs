/*
 * Runs as a Windows service that watches a configured folder and sends each file found there whose
 * path contains an allowed fragment to a pool of printer queues, with one PrinterInterop job
 * thread per file. OnStart starts RunMonitorLoop on a background thread. That loop waits for the
 * service to report Running, then calls LoadConfiguration to read the INI settings, validate
 * folders, check licensing and build the printer pool, then scans the folder and polls every 300
 * ms. The FileSystemWatcher Created handler and the rescans add PendingFile entries to
 * NewPendingFiles under its lock. The loop moves them into BatchPending and, while the schedule is
 * active, takes a free name from PrinterNames for each file. A change to the settings file reloads
 * configuration without rebuilding the pool. OnStop waits for the loop and for every printer name
 * to return, removes the extra printers, and sends buffered log text as mail.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Microsoft.Win32;

/// <summary>
/// ServiceBase subclass whose state is shared by the service-control callbacks, the monitor thread,
/// the watcher callbacks and the job threads. NewPendingFiles is only changed under a lock on
/// itself, and PrinterNames is locked while a job takes a name from it.
/// </summary>
public sealed class PrintMonitorService : ServiceBase
{
    /// <summary>
    /// Same numbering as the Win32 dwCurrentState values of a SERVICE_STATUS, declared as uint so
    /// the struct below keeps the native 32-bit field size.
    /// </summary>
    public enum CurrentState : uint
    {
        SERVICE_STOPPED = 0x00000001,
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_STOP_PENDING = 0x00000003,
        SERVICE_RUNNING = 0x00000004,
        SERVICE_CONTINUE_PENDING = 0x00000005,
        SERVICE_PAUSE_PENDING = 0x00000006,
        SERVICE_PAUSED = 0x00000007,
    }

    /// <summary>
    /// Field order and Sequential layout match the native SERVICE_STATUS: seven 32-bit fields, 28
    /// bytes. Marshal can therefore copy it to and from the unmanaged buffer used by the Advapi32
    /// wrappers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_STATUS
    {
        public uint serviceType;
        public PrintMonitorService.CurrentState currentState;
        public uint controlsAccepted;
        public uint win32ExitCode;
        public uint serviceSpecificExitCode;
        public uint checkPoint;
        public uint waitHint;
    }

    /// <summary>
    /// One queued file: its full path and a copy count that reaches the job through SetCopies.
    /// Every entry created in this class uses 0 copies. Being a struct, entries are copied into and
    /// out of the lists, so changing a queued item means replacing it.
    /// </summary>
    public struct PendingFile
    {
        public string FilePath;
        public int Copies;

        public PendingFile(string strFilePath, int iCopies)
        {
            FilePath = strFilePath;
            Copies = iCopies;
        }
    }

    /// <summary>
    /// Runs RunMonitorLoop. OnStop joins it, so the stop callback returns only after the loop has
    /// seen WorkerStopped and left its current pass.
    /// </summary>
    protected Thread WorkerThread;
    /// <summary>
    /// Loop condition of RunMonitorLoop. OnStop and ShutdownAfterFailure set it together with
    /// ShutdownRequested.
    /// </summary>
    protected bool WorkerStopped;
    /// <summary>
    /// Static and declared new, so it hides ServiceBase.ServiceName instead of setting it. Every
    /// name-based call here uses this copy, set in the constructor: the event log source, both
    /// ServiceControllers and the settings file name.
    /// </summary>
    public static new string ServiceName;
    /// <summary>
    /// Bound to this service's own name. RunMonitorLoop uses it only to block until the service
    /// control manager reports Running.
    /// </summary>
    private readonly ServiceController serviceController;
    /// <summary>
    /// Resolved by LoadConfiguration before any other setting. WriteLog appends here, and both
    /// folder scans skip a file listed with exactly this path.
    /// </summary>
    private string strLogFilePath;
    /// <summary>
    /// Folders for failed, backed-up and successful files. LoadConfiguration validates and if
    /// needed creates each one, and the monitor loop hands all three to every PrinterInterop.
    /// </summary>
    private string strErrPath;
    private string strBackupPath;
    private string strSuccessPath;
    /// <summary>
    /// Folder watched for new files, and scanned at start and after each settings reload. It is
    /// read from the INI with trailing separators removed and environment variables expanded.
    /// </summary>
    private string strOutputPath;
    /// <summary>
    /// Name of the first pool printer. The extra printers are named from it plus a separator and an
    /// index from 2 up, and OnStop deletes those same names.
    /// </summary>
    private string strPrimaryPrinter;
    /// <summary>
    /// Seconds LoadConfiguration waits before going on; 1 when the INI value does not parse.
    /// </summary>
    private int iStartupDelay;
    public string DefaultProfile;
    /// <summary>
    /// Controls recursive scanning and watching. When set, LoadConfiguration also refuses success,
    /// error and backup folders whose direct parent is the watched folder.
    /// </summary>
    private bool bToProcessSubDir;
    /// <summary>
    /// Options A and B are read only when subfolder processing is 1, and are passed unchanged to
    /// each PrinterInterop. bFolderOption is read on every load.
    /// </summary>
    private bool bSubDirOptionB;
    private bool bFolderOption;
    private bool bSubDirOptionA;
    /// <summary>
    /// Set by OnStop and ShutdownAfterFailure. The monitor loop, the wait for a free printer and
    /// the startup delay check it so they can end early.
    /// </summary>
    public bool ShutdownRequested;
    /// <summary>
    /// True only when the INI names a profile that HasProfile finds on the primary printer. It
    /// decides how the extra printers get their settings, and it is passed to each job.
    /// </summary>
    public bool HasDefaultProfile;
    /// <summary>
    /// Second controller for this service. ShutdownAfterFailure uses it to ask the service control
    /// manager to stop the service.
    /// </summary>
    public ServiceController ServiceMonitor;
    /// <summary>
    /// Both are created in RunMonitorLoop. Only NewFileWatcher's Created event and
    /// ChangedFileWatcher's Changed event are handled.
    /// </summary>
    public FileSystemWatcher NewFileWatcher;
    public FileSystemWatcher ChangedFileWatcher;
    /// <summary>
    /// Holds only the most recently configured job. Each dispatched thread was created from its own
    /// instance's Run, so replacing this field does not affect jobs already running.
    /// </summary>
    private PrinterInterop printerInterop;
    /// <summary>
    /// Replaced by ReportStatus for each status message and set back to null after the status
    /// thread finishes.
    /// </summary>
    private PrintTask printTask;
    /// <summary>
    /// Number of printers in the pool: the smallest of the requested count, the licence or trial
    /// cap and the installed printer count. OnStop waits until PrinterNames holds this many names
    /// again.
    /// </summary>
    public int ThreadCount;
    /// <summary>
    /// Created in OnStart before the worker starts, because LoadConfiguration calls its setters and
    /// the loop calls IsActiveNow on every pass.
    /// </summary>
    private PrintSchedule schedule;
    /// <summary>
    /// Schedule kind, 0 to 4, read from the INI. Any failed schedule read resets it to 0.
    /// </summary>
    private short scheduleType;
    private bool bIsWeekBased;
    /// <summary>
    /// Set by the constructor from the matched service name. It is used in the licensing calls and
    /// in the names of the trial and licence registry values.
    /// </summary>
    public int ProductCode;
    /// <summary>
    /// 3 in trial mode. When the licence registry value exists, it is the state returned by the
    /// licensing library.
    /// </summary>
    public int PrinterCountLimit;
    /// <summary>
    /// Trial days left: the demo period minus whole days since the issue date, set by
    /// ReadTrialRegistry.
    /// </summary>
    public int DaysRemaining;
    /// <summary>
    /// Static. The constructor sets it for two of the three service names. It becomes the primary
    /// pool entry, names the printer ValidatePrinterSettings inspects, and completes the status
    /// registry key path.
    /// </summary>
    public static string PrinterName;
    /// <summary>
    /// Registry subpath under which GetProfileDirectory reads the profile folder.
    /// </summary>
    public string ConfigRegistryPath;
    /// <summary>
    /// Set when ValidatePrinterSettings, the primary DEVMODE load or adding an extra printer fails.
    /// OnStop then neither waits for the pool nor deletes printers.
    /// </summary>
    private bool printerSetupFailed;
    /// <summary>
    /// Set from the INI on each load; an invalid or unparsable mode resets it to 0.
    /// </summary>
    public int OutputMode;
    public int SmtpPort;
    public bool SmtpUseSsl;
    /// <summary>
    /// Print options, read only when their feature flag is 1. Otherwise they keep their previous
    /// values, which start as 0, true and false.
    /// </summary>
    private int iPrintOption;
    private bool bPrintOptionB;
    private IContainer components;
    /// <summary>
    /// Consecutive WriteLog failures across all threads. Any successful write resets it, and
    /// reaching 100 stops the service.
    /// </summary>
    private int iLogRetryCount;

    /// <summary>
    /// Pool of free printer names. LoadConfiguration fills it with ThreadCount names, each dispatch
    /// removes index 0, and a name comes back only when its job returns it, so Count is the number
    /// of idle printers.
    /// </summary>
    public volatile List<string> PrinterNames = new List<string>();
    public bool ProcessingEnabled = true;
    /// <summary>
    /// Snapshot of NewPendingFiles being dispatched in the current pass; it is emptied at the end
    /// of each pass.
    /// </summary>
    public List<PendingFile> BatchPending = new List<PendingFile>();
    /// <summary>
    /// Queue filled by the watcher callback and the folder scans and drained by the monitor loop.
    /// </summary>
    public List<PendingFile> NewPendingFiles = new List<PendingFile>();
    /// <summary>
    /// Paths dispatched in the current pass. It is used to skip repeated paths within a batch and
    /// to pick out the items that go back to the queue.
    /// </summary>
    public List<string> ProcessedFiles = new List<string>();
    /// <summary>
    /// Full INI path, rebuilt at the start of every LoadConfiguration call.
    /// </summary>
    private string strSettingFilePath = string.Empty;
    /// <summary>
    /// MaxValue marks a date or time not read from the INI. ReadEndDate and ReadEndTime leave their
    /// fields at it when the key is short or missing, and schedule type 1 substitutes the start
    /// date for an unset end date.
    /// </summary>
    private DateTime dtStartDate = DateTime.MaxValue;
    private DateTime dtStartTime = DateTime.MaxValue;
    private DateTime dtEndDate = DateTime.MaxValue;
    private DateTime dtEndTime = DateTime.MaxValue;
    /// <summary>
    /// The days and week masks start at the same values that ReadDaysMask and ReadWeekMask pass as
    /// INI defaults and then refuse, so only an explicit, different mask is accepted.
    /// </summary>
    private string strDaysMask = ResourceLookup.et(-1876018522);
    private string strDayOfMonthMask = ResourceLookup.et(-1876018608);
    private string strWeekMask = ResourceLookup.et(-1876018576);
    /// <summary>
    /// Path fragments a file must contain to be queued. It is rebuilt on each load from the feature
    /// flags; an empty list means nothing is queued, because Any on an empty list is false.
    /// </summary>
    private List<string> allowedExtensions = new List<string>();
    /// <summary>
    /// True when no licence registry value exists. ThreadCount is then capped at 3 and at the
    /// installed printer count instead of at PrinterCountLimit.
    /// </summary>
    public bool UseSystemPrinterLimit = true;
    /// <summary>
    /// Predefined HKEY_LOCAL_MACHINE handle value, passed to the licensing query as the hive to
    /// read.
    /// </summary>
    private UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
    /// <summary>
    /// Mail settings read by LoadConfiguration for modes 1 and 2. SendNotification uses them, and
    /// an empty Cc or Bcc is left off the message.
    /// </summary>
    public string SmtpHost = string.Empty;
    public string FromAddress = string.Empty;
    public string SmtpUserName = string.Empty;
    public string SmtpPassword = string.Empty;
    public string FromDisplayName = string.Empty;
    public string ToAddress = string.Empty;
    public string CcAddress = string.Empty;
    public string BccAddress = string.Empty;
    public string MailSubject = string.Empty;
    /// <summary>
    /// When true, only messages sent as errors go out and PendingLog collects error text. When
    /// false, every message goes out, and LogBuffer is appended to PendingLog before each flush.
    /// </summary>
    public bool ErrorOnlyNotifications = true;
    /// <summary>
    /// Starts true and is only ever cleared in this class, by an invalid mail setting.
    /// SendNotification sends nothing while it is false.
    /// </summary>
    public bool EmailEnabled = true;
    /// <summary>
    /// Collects loop errors until the pool is idle or the service stops, then goes out as one
    /// message. LogBuffer is only read and cleared in this class.
    /// </summary>
    public StringBuilder PendingLog = new StringBuilder();
    public StringBuilder LogBuffer = new StringBuilder();
    private bool bPrintOptionA = true;

    /// <summary>
    /// Reads one key from an INI section. A missing key or file yields lpDefault, and a value
    /// longer than nSize-1 characters is truncated, so every 256-character buffer here caps a
    /// setting at 255 characters. The ANSI entry point converts strings with the system code page.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, EntryPoint = "GetPrivateProfileStringA")]
    private static extern int GetPrivateProfileString(
        string lpApplicationName,
        string lpKeyName,
        string lpDefault,
        StringBuilder lpReturnedString,
        int nSize,
        string lpFileName
        );

    #region for reading printer settings Code HooK
    /// <summary>
    /// Loads a printer's DEVMODE and returns a handle, zero on failure. Callers pair it with the
    /// release import below, and with the save import when settings were changed through the
    /// handle.
    /// </summary>
    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr LoadBlackIceDEVMODE(string lpszPtr);

    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern bool SaveBlackIceDEVMODE(string lpszPtr, IntPtr hPtr);


    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern bool ReleaseBlackIceDEVMODE(IntPtr hPtr);


    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetOutputDirectory(IntPtr hPtr);


    /// <summary>
    /// Profile count and profile names for a printer, looked up by printer name. HasProfile walks
    /// indexes 0 to count-1.
    /// </summary>
    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern int GetNumberOfProfiles(string lpzPrinterName, ref int piCount);


    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetProfileName(string lpzPrinterName,
                                            uint dwIndex,
                                            [In, Out] StringBuilder lpBuffer,
                                            ref uint lpdwSize);

    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern bool CreateProfileFile(string lpzPrinterName, string lpzProfileName, string lpFilePath, string lpzFilteName, IntPtr hPtr);


    /// <summary>
    /// Apply a profile from a file path, or a stored profile by name, to a DEVMODE handle.
    /// LoadConfiguration writes the change to the printer with the save call that follows.
    /// </summary>
    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern bool ApplyProfileFile(string lpzPrinterName, string lpzFilteName, IntPtr hPtr);


    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern bool ApplyProfile(string lpzPrinterName, string lpzProfileName, IntPtr hPtr);


    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern bool DeleteProfile(string lpzPrinterName, string lpzProfileName);

    /// <summary>
    /// Queries on a loaded DEVMODE. ValidatePrinterSettings uses them to refuse settings the
    /// service cannot run with.
    /// </summary>
    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern Boolean IsEmailSilentSendingEnabled(IntPtr hPtr);

    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern Boolean IsSharePointSilentEnabled(IntPtr hPtr);

    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern Boolean IsSharePointUploadEnabled(IntPtr hPtr);

    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern Boolean IsSendInEmailEnabled(IntPtr hPtr, ref Boolean bOn);

    [DllImport("BlackIceDEVMODEx.dll", CharSet = CharSet.Unicode)]
    private static extern Boolean IsKeepExistingFilesEnabled(IntPtr hPtr);
    #endregion for reading printer settings Code HooK

    #region for Invoking Auto print dll/exe methods

    /// <summary>
    /// readPrinterSettings calls initialize, reads the error code and its text on failure, then
    /// uninitializes. In this class the library is used only to check that it initializes.
    /// </summary>
    [DllImport("BiAutoPrintx.dll", CharSet = CharSet.Unicode)]
    private static extern bool BIAPInitialize();

    [DllImport("BiAutoPrintx.dll", CharSet = CharSet.Unicode)]
    private static extern bool BIAPUnInitialize();


    [DllImport("BiAutoPrintx.dll", CharSet = CharSet.Unicode)]
    private static extern short BIAPGetLastError();


    /// <summary>
    /// Returns a pointer to a Unicode string, which GetErrorString copies.
    /// </summary>
    [DllImport("BiAutoPrintx.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr BIAPGetErrorStringW(int nErrorCode);

    #endregion for Invoking Auto print dll/exe methods

    #region for Licesning DLL

    /// <summary>
    /// Licensing imports: initialize for a product code, then read either the running licence state
    /// or the demo issue date and period from a licence string.
    /// </summary>
    [DllImport("eLicensex.dll", CharSet = CharSet.Ansi)]
    private static extern int eLic_Initialize(int nProductCode, String lpszProductName, String lpszCertificatePath, String lpszLicenseCode);


    [DllImport("eLicensex.dll", CharSet = CharSet.Ansi)]
    private static extern uint eLic_GetRunningInf(UIntPtr hkey, ref uint dwLicenseType, ref uint dwState);


    [DllImport("eLicensex.dll", CharSet = CharSet.Ansi)]
    private static extern uint eLic_GetDemoPeriodFromLN(String szLicense, ref uint dwPeriod);


    [DllImport("eLicensex.dll", CharSet = CharSet.Ansi)]
    private static extern uint eLic_GetDemoDateFromLN(String szLicense, ref uint wYear, ref uint wMonth, ref uint wDay);

    #endregion for Licesning DLL


    #region for Open Service Manager Code HooK

    /// <summary>
    /// Both take a pointer to a SERVICE_STATUS buffer. The wrappers below allocate that buffer,
    /// copy the struct and free it.
    /// </summary>
    [DllImport("Advapi32.dll")]
    public static extern bool QueryServiceStatus(IntPtr hService, IntPtr pSvce);
    [DllImport("Advapi32.dll")]
    public static extern bool SetServiceStatus(IntPtr hServiceStatus, IntPtr hStatus);

    #endregion for Open Service Manager Code HooK

    #region for reading registry non-printer settings

    /// <summary>
    /// Printer install helpers. AddPrinter and DeletePrinter treat a result of 0 as success and log
    /// any other value.
    /// </summary>
    [DllImport("Mydll_NT.dll", CharSet = CharSet.Ansi)]
    private static extern int dAddParallelPrinter2(string pszLogPort, string pszPrinterName);

    [DllImport("Mydll_NT.dll", CharSet = CharSet.Ansi)]
    private static extern int dDeleteParallelPrinter(string pszLogPort);

    [DllImport("Mydll_NT.dll", CharSet = CharSet.Ansi)]
    private static extern bool dIsInstalledPrinter(string pszPrinterName);

    [DllImport("Mydll_NT.dll", CharSet = CharSet.Ansi)]
    private static extern int dGetPrinterCount(string pszPrinterName, out int piCount);
    #endregion for reading registry non-printer settings

    /// <summary>
    /// Picks the first installed service whose name matches one of three names, and copies that
    /// service's name, printer name, settings registry path and product code into the fields. The
    /// third match sets only ServiceName, so in a fresh process PrinterName and ConfigRegistryPath
    /// stay null and ProductCode stays 0. Both controllers are bound to the name chosen here.
    /// </summary>
    public PrintMonitorService()
    {
        InitializeComponent();
        ServiceController[] services = ServiceController.GetServices();          //grab all available services

        foreach (ServiceController sc in services)
        {
            if (sc.ServiceName.Equals(ResourceLookup.et(-1876018580)))
            {
                PrinterName = ResourceLookup.et(-1876018675);
                ServiceName = ResourceLookup.et(-1876018580);
                ConfigRegistryPath = ResourceLookup.et(-1876018653);
                ProductCode = 27;
                break;
            }
            if (sc.ServiceName.Equals(ResourceLookup.et(-1876018744)))
            {
                ServiceName = ResourceLookup.et(-1876018744);
                PrinterName = ResourceLookup.et(-1876018675);
                ServiceName = ResourceLookup.et(-1876018744);
                ConfigRegistryPath = ResourceLookup.et(-1876018720);
                ProductCode = 83;
                break;
            }
            if (sc.ServiceName.Equals(ResourceLookup.et(-1876018816)))
            {
                ServiceName = ResourceLookup.et(-1876018816);
                break;
            }
        }
        serviceController = new ServiceController(ServiceName);
        WorkerStopped = false;

        ServiceMonitor = new ServiceController(ServiceName);

    }

    /// <summary>
    /// Copies the null-terminated Unicode directory text behind the returned pointer; a zero
    /// pointer gives null.
    /// </summary>
    private static string getOutPutPath(IntPtr hPtr)
    {

        IntPtr textPointer = GetOutputDirectory(hPtr);
        return Marshal.PtrToStringUni(textPointer);
    }

    /// <summary>
    /// Same copy for the auto-print library's error text for a given code.
    /// </summary>
    private string GetErrorString(int iErrorCode)
    {

        IntPtr textPointer = BIAPGetErrorStringW(iErrorCode);
        return Marshal.PtrToStringUni(textPointer);
    }

    /// <summary>
    /// Allocates an unmanaged buffer of SERVICE_STATUS size, 28 bytes, lets the API fill it, copies
    /// it into pSvce and frees the buffer. pSvce is only meaningful when the call returns true.
    /// </summary>
    public static bool QueryServiceStatusInfo(IntPtr hService, out PrintMonitorService.SERVICE_STATUS pSvce)
    {
        IntPtr statusBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PrintMonitorService.SERVICE_STATUS)));
        bool result = PrintMonitorService.QueryServiceStatus(hService, statusBuffer);
        pSvce = (PrintMonitorService.SERVICE_STATUS)Marshal.PtrToStructure(statusBuffer, typeof(PrintMonitorService.SERVICE_STATUS));

        Marshal.FreeHGlobal(statusBuffer);
        return result;
    }

    /// <summary>
    /// Copies pSvce into a fresh unmanaged buffer. fDeleteOld is false because the buffer holds no
    /// earlier structure to free. The buffer is freed only after the API has read it.
    /// </summary>
    public static bool SetServiceStatusInfo(IntPtr hService, PrintMonitorService.SERVICE_STATUS pSvce)
    {
        IntPtr statusBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PrintMonitorService.SERVICE_STATUS)));
        Marshal.StructureToPtr(pSvce, statusBuffer, false);
        bool result = PrintMonitorService.SetServiceStatus(hService, statusBuffer);
        Marshal.FreeHGlobal(statusBuffer);
        return result;
    }

    /// <summary>
    /// Returns quickly, because configuration, scanning and printing all run on the background
    /// worker. If creating or starting the thread throws, the error is logged and mailed, and
    /// ExitCode is not set.
    /// </summary>
    protected override void OnStart(string[] args)
    {
        try
        {
            // Must exist before the worker runs, since LoadConfiguration calls its setters.
            schedule = new PrintSchedule();
            ThreadStart threadStart = new ThreadStart(RunMonitorLoop);
            WorkerThread = new Thread(threadStart);
            // A background thread does not keep the process alive once the service host exits.
            WorkerThread.IsBackground = true;
            WorkerStopped = false;
            WorkerThread.Start();
            ExitCode = 0;
        }
        catch (Exception ex)
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876018784) + ServiceName + ResourceLookup.et(-1876018866) + ex.Message), EventLogEntryType.Error);
            SendNotification(ResourceLookup.et(-1876018784) + ServiceName + ResourceLookup.et(-1876018866) + ex.Message, true);
        }
        base.OnStart(args);
    }

    /// <summary>
    /// Stops in a fixed order: signal and join the worker, make sure a second named service is
    /// running, wait for every pool printer to come back, delete the extra printers, then report
    /// and send buffered messages. The pool wait comes before deletion so that no extra printer is
    /// removed while a job still holds its name.
    /// </summary>
    protected override void OnStop()
    {
        WriteLog(ServiceName + ResourceLookup.et(-1876018873));

        ShutdownRequested = true;
        WorkerStopped = true;
        // Join has no timeout. The worker leaves after it sees WorkerStopped, and a batch still
        // waiting for a printer also ends, because ShutdownRequested is set.
        WorkerThread.Join();

        // Same start-and-wait as in LoadConfiguration: a named service that is not running is
        // started and given 20 seconds. Here a failure is only logged and the stop goes on.
        ServiceController serviceControllerCanceller = new ServiceController(ResourceLookup.et(-1876018841));

        if (serviceControllerCanceller.Status != ServiceControllerStatus.Running)
        {
            try
            {

                TimeSpan timeSpan = TimeSpan.FromMilliseconds(20000);
                WriteLog(ResourceLookup.et(-1876018927));
                serviceControllerCanceller.Start();

                serviceControllerCanceller.WaitForStatus(ServiceControllerStatus.Running, timeSpan);


            }
            catch (Exception exception)
            {
                WriteLog(ResourceLookup.et(-1876018982) + exception.Message);
            }

        }


        // Stop blocks until every printer name is back in the pool. A name taken for a job comes
        // back only when that job returns it, so a job that never returns it keeps OnStop here
        // indefinitely. After a failed printer setup the pool never filled and no job ran, so
        // there is nothing to wait for.
        while (!printerSetupFailed && PrinterNames.Count < ThreadCount)
        {
            Thread.Sleep(100);
        }

        // Mirrors the creation loop: for ThreadCount 3 it deletes the names with indexes 2 and 3
        // and leaves the primary printer in place.
        if (!printerSetupFailed && ThreadCount > 1)
        {
            for (int i = 2; i <= ThreadCount; i++)
            {
                DeletePrinter(strPrimaryPrinter + ResourceLookup.et(-1876018956) + i.ToString());
            }
        }

        ReportStatus(ResourceLookup.et(-1876018964));
        WriteLog(ServiceName + ResourceLookup.et(-1876019047));
        SendNotification(ServiceName + ResourceLookup.et(-1876019047), true);

        // Same flush as the idle check in the monitor loop. In error-only mode PendingLog goes out
        // as an error. Otherwise LogBuffer is appended to PendingLog, and both are cleared after
        // sending. SendNotification's own filter still decides whether anything is actually sent.
        if (ErrorOnlyNotifications)
        {
            lock (PendingLog)
            {
                if (PendingLog.Length > 0)
                {
                    SendNotification(PendingLog.ToString(), true);
                    PendingLog.Clear();
                }
            }
        }
        else
        {
            lock (LogBuffer)
            {
                PendingLog.Append(LogBuffer.ToString());
                if (PendingLog.Length > 0)
                {
                    SendNotification(PendingLog.ToString(), false);
                    LogBuffer.Clear();
                    PendingLog.Clear();
                }
            }
        }
        ExitCode = 0;
        base.OnStop();
    }

    /// <summary>
    /// Writes to the event log with ServiceName as source. Every failure is swallowed, so a logging
    /// problem never reaches the caller.
    /// </summary>
    private void log_To_EventViewer(string strMessage, EventLogEntryType EntryType)
    {
        try
        {
            System.Diagnostics.EventLog.WriteEntry(ServiceName, strMessage, EntryType);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Ends the service from inside after a fatal error: pauses 3 seconds, reports a status, sets
    /// both stop flags and ExitCode -1, then asks the service control manager to stop the service.
    /// It is called from the worker thread, the settings watcher's thread and WriteLog.
    /// </summary>
    protected void ShutdownAfterFailure()
    {
        Thread.Sleep(3000);

        ReportStatus(ResourceLookup.et(-1876018964));

        ShutdownRequested = true;
        WorkerStopped = true;
        ExitCode = -1;


        // Stop only sends the stop request and does not wait for the Stopped state.
        ServiceMonitor.Stop();


        ServiceMonitor.Close();
    }

    /// <summary>
    /// Worker body. It waits for Running, loads configuration including printer setup, starts the
    /// folder watcher and does a first scan, watches the settings file, then polls every 300 ms
    /// until WorkerStopped. Each pass dispatches queued files while the schedule is active. When
    /// the pool is idle and nothing is queued, it flushes buffered messages.
    /// </summary>
    protected void RunMonitorLoop()
    {
        // Blocks without a timeout until the service control manager reports Running, so
        // configuration and printer setup happen after the start callback has finished.
        serviceController.WaitForStatus(ServiceControllerStatus.Running);

        // Four status reports in a row before configuration; the fourth value is sent again after
        // a successful load.
        ReportStatus(ResourceLookup.et(-1876019064));
        ReportStatus(ResourceLookup.et(-1876019065));
        ReportStatus(ResourceLookup.et(-1876019022));
        ReportStatus(ResourceLookup.et(-1876019031));

        // A false result shuts the service down. printerSetupFailed then tells OnStop whether the
        // pool can be waited for.
        if (!LoadConfiguration(true))
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876019109)), EventLogEntryType.Error);

            ShutdownAfterFailure();
            return;
        }

        if (!ShutdownRequested)
        {
            ReportStatus(ResourceLookup.et(-1876019031));
            WriteLog(ServiceName + ResourceLookup.et(-1876019090));
            // Resets the three registry counters for this printer to the same value the loop
            // writes as status after each batch.
            setUpdatedCounter(ResourceLookup.et(-1876019175));
            setFailedCounter(ResourceLookup.et(-1876019175));
            set_ProcessingCounter(ResourceLookup.et(-1876019175));

            NewFileWatcher = new FileSystemWatcher();
            NewFileWatcher.Filter = ResourceLookup.et(-1876019183);
            NewFileWatcher.Path = strOutputPath.ToString();

            // Recursive watching follows the same setting as the scan below.
            if (bToProcessSubDir == true)
            {
                NewFileWatcher.IncludeSubdirectories = true;
            }
            else
            {
                NewFileWatcher.IncludeSubdirectories = false;
            }
            NewFileWatcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.LastAccess);


            // Only the Created event is subscribed. A file renamed into the folder, or overwritten
            // in place, is not queued until the next settings reload rescans the folder.
            NewFileWatcher.Created += new FileSystemEventHandler(fileSystemWatcher_Created);

            // 1 MB instead of the default 8 KB, so a burst of creations is less likely to overflow
            // the watcher's queue.
            NewFileWatcher.InternalBufferSize = 1024 * 1024;
            // Enabled before the initial listing, so a file arriving during the scan is not
            // missed. Such a file can be queued twice; the ProcessedFiles check dispatches it once
            // per batch.
            NewFileWatcher.EnableRaisingEvents = true;
            string[] strFilenames;
            if (bToProcessSubDir == true)
            {
                strFilenames = Directory.GetFiles(strOutputPath, ResourceLookup.et(-1876019183), SearchOption.AllDirectories);
            }
            else
            {
                strFilenames = Directory.GetFiles(strOutputPath, ResourceLookup.et(-1876019183), SearchOption.TopDirectoryOnly);
            }


            // Every scanned file is queued with 0 copies; duplicates from the watcher are handled
            // later, not here.
            foreach (var strFile in strFilenames)
            {
                bool bHidden;
                bool bHiddenSys;
                // A file listed a moment ago may be gone already.
                try
                {
                    bHidden = (File.GetAttributes(strFile) & FileAttributes.Hidden) == FileAttributes.Hidden;
                    bHiddenSys = (File.GetAttributes(strFile) & FileAttributes.System) == FileAttributes.System;
                }
                catch (IOException)
                {
                    continue;
                }

                // The log file is skipped only when listed with exactly the configured spelling,
                // since the comparison is ordinal.
                if ((strFile != strLogFilePath) && (!bHidden) && (!bHiddenSys))
                {
                    // Contains matches an allowed fragment anywhere in the full path, directory
                    // names included, not only at the end.
                    if (allowedExtensions.Any(s => strFile.Contains(s)))
                    {
                        lock (NewPendingFiles)
                        {
                            NewPendingFiles.Add(new PendingFile(strFile, 0));
                        }
                    }
                }
            }
            // Logged once at start when the scan found nothing to queue.
            if (NewPendingFiles.Count == 0)
            {
                WriteLog(ServiceName + ResourceLookup.et(-1876019185));
            }

            // Watches only the settings file, by name, in its own folder; its Changed handler
            // reloads configuration.
            ChangedFileWatcher = new FileSystemWatcher();
            ChangedFileWatcher.Filter = Path.GetFileName(strSettingFilePath);

            ChangedFileWatcher.Path = System.IO.Path.GetDirectoryName(strSettingFilePath);
            ChangedFileWatcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess);
            ChangedFileWatcher.Changed += new FileSystemEventHandler(settingFileWatcher_Changed);
            ChangedFileWatcher.EnableRaisingEvents = true;


            // Each pass sleeps first. With nothing queued, a pass costs one count read under the
            // lock.
            while (!WorkerStopped)
            {
                Thread.Sleep(300);

                try
                {
                    int cntlstDetectedFiles = 0;
                    // Only the count is read here; the move into BatchPending below takes the lock
                    // again.
                    lock (NewPendingFiles)
                    {
                        cntlstDetectedFiles = NewPendingFiles.Count;
                    }
                    // Nothing is dispatched outside the schedule window. Files keep accumulating
                    // in NewPendingFiles until IsActiveNow returns true.
                    if (!ShutdownRequested && cntlstDetectedFiles > 0 && schedule.IsActiveNow())
                    {
                        // The status and registry flag mark the start of a batch and are set back
                        // after the pass.
                        ReportStatus(ResourceLookup.et(-1876019166));
                        setStatus(ResourceLookup.et(-1876017187));
                        WriteLog(ServiceName + ResourceLookup.et(-1876017195));

                        // The queue is moved in one step under its lock, so a file added by the
                        // watcher lands either in this batch or in the next one.
                        BatchPending.Clear();
                        lock (NewPendingFiles)
                        {
                            BatchPending.AddRange(NewPendingFiles);
                            NewPendingFiles.Clear();
                        }

                        // BatchPending is not changed during this foreach; it is refilled and
                        // cleared only before and after the loop.
                        foreach (var ListItem in BatchPending)
                        {

                            // A path already dispatched in this batch is skipped, which absorbs
                            // paths queued twice by the scan and the watcher.
                            if (!ProcessedFiles.Contains(ListItem.FilePath))
                            {

                                // The schedule is checked again per file. A window that closes
                                // mid-batch stops dispatch; the files not dispatched go back to
                                // NewPendingFiles after the loop.
                                if (ShutdownRequested || !schedule.IsActiveNow())
                                {
                                    break;
                                }

                                // Stays true unless a printer is taken; a wait cut short by a stop
                                // or by the window closing leaves it true.
                                bool waitPrintingBusy = true;

                                while (waitPrintingBusy)
                                {


                                    if (ShutdownRequested || !schedule.IsActiveNow())
                                    {
                                        break;
                                    }

                                    // Locked so that the Count check and the removal of index 0
                                    // happen together. The inner lock on the same object re-enters
                                    // the same monitor.
                                    lock (PrinterNames)
                                    {
                                        if (ShutdownRequested)
                                        {
                                            // This break leaves the wait loop, not just the lock
                                            // block.
                                            break;
                                        }

                                        if (PrinterNames.Count > 0)
                                        {
                                            // A fresh job object for each file; every setting is
                                            // handed to it before its thread starts.
                                            printerInterop = new PrinterInterop(this);

                                            printerInterop.SetBackupFolder(strBackupPath);
                                            printerInterop.SetErrorFolder(strErrPath);
                                            printerInterop.SetSuccessFolder(strSuccessPath);
                                            // Takes the first free name; the same index is removed
                                            // below, still under the lock.
                                            printerInterop.SetPrinter(PrinterNames[0]);
                                            printerInterop.SetLogFile(strLogFilePath);
                                            printerInterop.SetFile(ListItem.FilePath);
                                            printerInterop.SetCopies(ListItem.Copies);
                                            printerInterop.SetHasDefaultProfile(HasDefaultProfile);
                                            printerInterop.SetServiceName(ServiceName);
                                            printerInterop.SetSubDirOptionB(bSubDirOptionB);
                                            printerInterop.SetFolderOption(bFolderOption);
                                            printerInterop.SetWatchedFolder(strOutputPath);
                                            printerInterop.SetSubDirOptionA(bSubDirOptionA);
                                            printerInterop.SetPrintOption(iPrintOption);
                                            printerInterop.SetPrintOptionA(bPrintOptionA);
                                            printerInterop.SetPrintOptionB(bPrintOptionB);

                                            // The thread is neither marked background nor tracked.
                                            // OnStop learns that jobs are finished only through
                                            // their names returning to the pool.
                                            Thread obWorkerThread = new Thread(new ThreadStart(printerInterop.Run));

                                            lock (PrinterNames)
                                            {
                                                // Removed before the thread starts, so the job
                                                // cannot hand its name back before it has been taken
                                                // out.
                                                PrinterNames.RemoveAt(0);

                                            }

                                            obWorkerThread.Start();
                                            waitPrintingBusy = false;

                                            break;


                                        }

                                    }
                                    // No printer is free: poll again after 10 ms, rechecking the
                                    // stop flag and the schedule.
                                    Thread.Sleep(10);

                                }


                                // For a batch of 3 with no new arrivals this reports 3, 2 and 1,
                                // because each file is added to ProcessedFiles only after this
                                // call.
                                UpdatePendingCount();

                                // Marked as processed after dispatch, not after the print
                                // finishes; a file whose wait for a printer was cut short is not.
                                if (!waitPrintingBusy)
                                {
                                    ProcessedFiles.Add(ListItem.FilePath);
                                }

                            }

                            // Checked after every item, skipped repeats included, so a closed
                            // window ends the pass at once.
                            if (ShutdownRequested || !schedule.IsActiveNow())
                            {
                                break;
                            }


                        }
                        // Files left undispatched by a closing window or a stop wait for the
                        // next batch.
                        lock (NewPendingFiles)
                        {
                            // Items not in ProcessedFiles go back in their original order, with
                            // their copy counts; repeated paths in the batch go back as repeats.
                            NewPendingFiles.AddRange(BatchPending.Where(item => !ProcessedFiles.Contains(item.FilePath)));
                        }
                        BatchPending.Clear();
                        ProcessedFiles.Clear();

                        // Both BatchPending and ProcessedFiles were just cleared, so this count
                        // equals NewPendingFiles.Count, which is files that arrived during the
                        // batch or were left undispatched.
                        int count = NewPendingFiles.Count + BatchPending.Count - ProcessedFiles.Count;

                        ReportStatus(ResourceLookup.et(-1876017211) + count.ToString());

                        set_ProcessingCounter(count.ToString());
                        ReportStatus(ResourceLookup.et(-1876017165));
                        setStatus(ResourceLookup.et(-1876019175));

                        Thread.Sleep(100);
                    }
                }

                catch (Exception ex)
                {
                    // Any exception in a pass is logged and added to PendingLog, and the loop goes
                    // on with the next pass.
                    WriteLog(ResourceLookup.et(-1876017171) + ex.Message.ToString());

                    lock (PendingLog)
                    {
                        PendingLog.Append(ResourceLookup.et(-1876017171) + ex.Message.ToString());
                    }
                }

                // Idle test: every printer is back in the pool and nothing is queued or in a
                // batch. Only then are buffered messages sent, so a busy period produces one
                // message rather than one per error.
                if (PrinterNames.Count == ThreadCount && NewPendingFiles.Count + BatchPending.Count == 0)
                {
                    if (ErrorOnlyNotifications)
                    {
                        lock (PendingLog)
                        {
                            if (PendingLog.Length > 0)
                            {
                                SendNotification(PendingLog.ToString(), true);

                                PendingLog.Clear();
                            }

                        }
                    }
                    else
                    {
                        lock (LogBuffer)
                        {

                            PendingLog.Append(LogBuffer.ToString());

                            if (PendingLog.Length > 0)
                            {
                                SendNotification(PendingLog.ToString(), false);
                                LogBuffer.Clear();
                                PendingLog.Clear();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread for each file created in the watched tree. It skips names
    /// starting with the prefix tested into bTempFileExists, hidden and system files, and paths
    /// without an allowed fragment. Accepted files are queued with 0 copies, and the pending count
    /// is updated.
    /// </summary>
    void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
    {

        if (e.ChangeType == WatcherChangeTypes.Created)
        {
            bool bTempFileExists = e.Name.StartsWith(ResourceLookup.et(-1876017266));


            bool bHidden;
            bool bHiddenSys;
            // A short-lived file may be gone already; there is nothing to queue then.
            try
            {
                bHidden = (File.GetAttributes(e.FullPath) & FileAttributes.Hidden) == FileAttributes.Hidden;
                bHiddenSys = (File.GetAttributes(e.FullPath) & FileAttributes.System) == FileAttributes.System;
            }
            catch (IOException)
            {
                return;
            }

            if ((!bTempFileExists) && (!bHidden) && (!bHiddenSys))

            {
                bool toadd = false;


                lock (NewPendingFiles)
                {
                    // toadd is false only when the path is already in both NewPendingFiles and
                    // BatchPending; a path found in just one of them is queued again.
                    toadd = !checkFileExists(NewPendingFiles, e.FullPath) || !checkFileExists(BatchPending, e.FullPath);
                }


                if (toadd)
                {


                    // Blocks the watcher callback until the file can be opened for reading, so a
                    // file that is still being written is not queued half-copied. A file that is
                    // gone meanwhile is not queued.
                    if (!isFileAccessable(e.FullPath))
                    {
                        return;
                    }




                    // Checked after the wait, against the allowed list as it is at that moment.
                    if (allowedExtensions.Any(s => e.FullPath.Contains(s)))
                    {
                        lock (NewPendingFiles)
                        {
                            NewPendingFiles.Add(new PendingFile(e.FullPath, 0));
                            // Called while holding the NewPendingFiles lock. It reports through
                            // ReportStatus, which waits for a status thread, so the scans and the
                            // monitor loop wait that long for the lock too.
                            UpdatePendingCount();
                        }
                    }
                }

            }
        }


    }

    /// <summary>
    /// Reloads configuration when the settings file changes, without rebuilding the printer pool,
    /// then rescans the watched folder and merges duplicate queue entries. Events are switched off
    /// while it runs, so the several Changed events a single save can raise trigger one reload. A
    /// failed reload stops the service.
    /// </summary>
    void settingFileWatcher_Changed(object sender, FileSystemEventArgs e)
    {

        if (e.ChangeType == WatcherChangeTypes.Changed)
        {
            ChangedFileWatcher.EnableRaisingEvents = false;
            WriteLog(ResourceLookup.et(-1876017274));
            // Gives the writer a second to finish before the file is read.
            Thread.Sleep(1000);
            // false skips the thread count, the pool and the DEVMODE setup. The licence check, the
            // startup delay and the wait for the named service still run.
            Boolean isReloaded = LoadConfiguration(false);


            if (!isReloaded)
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876017320)), EventLogEntryType.Error);


                // On this path the settings watcher stays disabled, since raising events is
                // switched back on only at the end.
                ShutdownAfterFailure();

                return;
            }
            // Same scan as at start, using the reloaded folder and subfolder setting. Files
            // already queued are added again, then merged by the Distinct step below.
            string[] strFilenames;
            if (bToProcessSubDir == true)
            {
                strFilenames = Directory.GetFiles(strOutputPath, ResourceLookup.et(-1876019183), SearchOption.AllDirectories);
            }
            else
            {
                strFilenames = Directory.GetFiles(strOutputPath, ResourceLookup.et(-1876019183), SearchOption.TopDirectoryOnly);
            }


            foreach (var strFile in strFilenames)
            {
                bool bHidden;
                bool bHiddenSys;
                // A file listed a moment ago may be gone already.
                try
                {
                    bHidden = (File.GetAttributes(strFile) & FileAttributes.Hidden) == FileAttributes.Hidden;
                    bHiddenSys = (File.GetAttributes(strFile) & FileAttributes.System) == FileAttributes.System;
                }
                catch (IOException)
                {
                    continue;
                }

                if ((strFile != strLogFilePath) && (!bHidden) && (!bHiddenSys))
                {
                    if (allowedExtensions.Any(s => strFile.Contains(s)))
                    {

                        // The rescan adds under the NewPendingFiles lock that the monitor loop and
                        // the Created handler use.
                        lock (NewPendingFiles)
                        {
                            NewPendingFiles.Add(new PendingFile(strFile, 0));
                        }
                    }

                }
            }


            // Distinct compares PendingFile by value, so only entries with the same path and the
            // same Copies are merged. A rescan after a settings change would otherwise queue every
            // file twice. The list is thinned in place, so every thread keeps locking the same one.
            lock (NewPendingFiles)
            {
                List<PendingFile> distinctFiles = NewPendingFiles.Distinct().ToList();
                NewPendingFiles.Clear();
                NewPendingFiles.AddRange(distinctFiles);
            }

            // Setting Path on an enabled watcher restarts it on the new folder.
            NewFileWatcher.Path = strOutputPath.ToString();

            ChangedFileWatcher.EnableRaisingEvents = true;

        }


    }

    /// <summary>
    /// Linear search by exact path. String == is ordinal and case-sensitive, so the same file
    /// reached with different casing does not match. Callers hold the NewPendingFiles lock.
    /// </summary>
    private bool checkFileExists(List<PendingFile> lstItems, string strCheck)
    {
        for (int i = 0; i < lstItems.Count; i++)
        {
            if (lstItems[i].FilePath == strCheck)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Appends one timestamped line to strLogFilePath, creating the file if needed, and also sends
    /// the line as a status through ReportStatus. A failed write sleeps 100 ms and calls itself
    /// again. When the shared counter reaches 100 consecutive failures, it logs to the event log
    /// and stops the service. The worst case is 99 retries, about 9.9 seconds of sleeping, before
    /// shutdown.
    /// </summary>
    internal void WriteLog(string strMsg)
    {
        string strDate;
        int iCounter;

        try
        {
            strDate = DateTime.Now.ToString(ResourceLookup.et(-1876017291)) + ResourceLookup.et(-1876017379);

            if (!File.Exists(strLogFilePath))
            {

                File.WriteAllText(strLogFilePath, (strDate + strMsg + Environment.NewLine));
            }
            else
            {
                File.AppendAllText(strLogFilePath, strDate + strMsg + Environment.NewLine);
            }

            ReportStatus(strDate + strMsg);
            // A success on any thread resets the consecutive-failure count.
            iLogRetryCount = 0;
        }
        catch (Exception ex2)
        {

            // Interlocked keeps the count exact when several threads fail at once; their failures
            // add up toward the same limit.
            iCounter = Interlocked.Increment(ref iLogRetryCount);
            if (iCounter < 100)
            {

                Thread.Sleep(100);
                WriteLog(strMsg);
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876017398) + ex2.Message + ResourceLookup.et(-1876017366) + strLogFilePath), EventLogEntryType.Error);

                ShutdownAfterFailure();

            }
        }
    }

    /// <summary>
    /// Hands a status text and the service name to a new PrintTask, runs its Run on a separate
    /// thread, then joins that thread, so the caller waits for Run to finish. Every WriteLog passes
    /// through here, so a slow status consumer slows logging on all threads.
    /// </summary>
    internal void ReportStatus(string strStatuscodeValue)
    {
        // The field is replaced on each call; the thread started below keeps the instance it was
        // created from.
        printTask = new PrintTask();
        printTask.SetStatusText(strStatuscodeValue);
        printTask.SetServiceName(ServiceName);
        Thread statusThread = new Thread(new ThreadStart(printTask.Run));
        statusThread.Start();
        statusThread.Join();
        printTask = null;
    }

    /// <summary>
    /// Reads and validates every setting from the service's INI file, in a fixed order. The order
    /// is: log file; auto-print and licence check; startup delay; the named helper service; the
    /// printer pool and profiles, only when bInitializePrinters is true; subfolder and folder
    /// options; the watched, success, error and backup folders; the schedule; allowed extensions;
    /// mail. It returns false at the first setting it cannot accept, and later fields keep their
    /// earlier values.
    /// </summary>
    internal bool LoadConfiguration(bool bInitializePrinters)
    {
        // CodeBase is a file URI. Path.GetDirectoryName leaves it prefixed with file:\ and Remove
        // drops those six characters. The INI name includes ServiceName, so each service name
        // reads its own file.
        strSettingFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + ResourceLookup.et(-1876018294) + ServiceName + ResourceLookup.et(-1876017445);
        strSettingFilePath = strSettingFilePath.Remove(0, 6);

        log_To_EventViewer(string.Format(ResourceLookup.et(-1876017450) + strSettingFilePath), EventLogEntryType.Information);

        try
        {
            StringBuilder retVal = new StringBuilder(256);
            // Read inside the try, so any failure while resolving the log path is reported as a
            // settings-file error.
            GetPrivateProfileString(ResourceLookup.et(-1876017465), ResourceLookup.et(-1876017426), string.Empty, retVal, 256, strSettingFilePath);
            strLogFilePath = retVal.ToString();

            log_To_EventViewer(string.Format(ResourceLookup.et(-1876017512) + strLogFilePath), EventLogEntryType.Information);

            string strFileName = Path.GetFileName(strLogFilePath);

            // Only the file-name part is checked, so an empty value, or one ending in a separator,
            // is refused.
            if (strFileName.Length < 1)
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876017530) + strSettingFilePath), EventLogEntryType.Error);

                return false;
            }

            // The two Replace calls map two tokens to a third before environment variables are
            // expanded. The same transform is applied to every configured path.
            strLogFilePath = Environment.ExpandEnvironmentVariables(strLogFilePath.Replace(ResourceLookup.et(-1876017499), ResourceLookup.et(-1876017582)).Replace(ResourceLookup.et(-1876017590), ResourceLookup.et(-1876017582)));

            // The expanded path is refused if it contains any of seven fragments. The same seven
            // checks guard the watched, success, error and backup folders.
            if ((strLogFilePath.Contains(ResourceLookup.et(-1876017597)) || strLogFilePath.Contains(ResourceLookup.et(-1876017541)) || strLogFilePath.Contains(ResourceLookup.et(-1876017549)) || strLogFilePath.Contains(ResourceLookup.et(-1876017560)) || strLogFilePath.Contains(ResourceLookup.et(-1876017568)) || strLogFilePath.Contains(ResourceLookup.et(-1876017640)) || strLogFilePath.Contains(ResourceLookup.et(-1876017648))))
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876017656)), EventLogEntryType.Error);

                return false;
            }
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876017366) + strLogFilePath), EventLogEntryType.Information);

            String logFileDirectory = Path.GetDirectoryName(strLogFilePath);

            // EnsureDirectoryExists runs only when the folder is missing, and a creation failure
            // ends the load.
            if (!(Directory.Exists(logFileDirectory)) && (EnsureDirectoryExists(logFileDirectory) == false))
            {
                WriteLog(ResourceLookup.et(-1876017770) + logFileDirectory);

                return false;

            }

            if (!checkAccessRights(logFileDirectory))
            {
                WriteLog(ResourceLookup.et(-1876017749) + logFileDirectory);

                return false;
            }
        }
        catch
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876017530) + strSettingFilePath), EventLogEntryType.Error);
            return false;
        }

        // From here on WriteLog writes to the resolved log file.
        WriteLog(ServiceName + ResourceLookup.et(-1876017841));
        WriteLog(ResourceLookup.et(-1876017366) + strLogFilePath);

        // Checks the auto-print library and the licence. This sets UseSystemPrinterLimit and
        // PrinterCountLimit, which the thread-count rules below read.
        if (!readPrinterSettings())
            return false;

        // Startup delay in seconds. It is read on every load, so a reload waits as well.
        StringBuilder retValDelay = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876017465), ResourceLookup.et(-1876017796), string.Empty, retValDelay, 256, strSettingFilePath);

        int iDelay;
        if (int.TryParse(retValDelay.ToString(), out iDelay))
        {
            iStartupDelay = iDelay;
        }
        else
        {
            iStartupDelay = 1;
        }

        log_To_EventViewer(string.Format(ResourceLookup.et(-1876017824) + iDelay.ToString()), EventLogEntryType.Information);
        WriteLog(ResourceLookup.et(-1876017824) + iDelay.ToString());

        // Sleeps one second per unit of delay and checks ShutdownRequested after each, so a stop
        // request ends the wait within a second.
        for (int i = 0; i < iStartupDelay; i++)
        {
            Thread.Sleep(1000);
            if (ShutdownRequested)
            {
                break;
            }
        }

        // A named service that is not running is started and awaited for 20 seconds. Here a
        // timeout or a start failure fails the whole load.
        ServiceController serviceControllerCanceller = new ServiceController(ResourceLookup.et(-1876018841));

        if (serviceControllerCanceller.Status != ServiceControllerStatus.Running)
        {
            try
            {
                TimeSpan timeSpan = TimeSpan.FromMilliseconds(20000);
                WriteLog(ResourceLookup.et(-1876018927));
                serviceControllerCanceller.Start();

                serviceControllerCanceller.WaitForStatus(ServiceControllerStatus.Running, timeSpan);
            }
            catch (Exception exception)
            {
                WriteLog(ResourceLookup.et(-1876018982) + exception.Message);
                return false;
            }
        }

        // Only the start-up load builds the pool; reloads keep the existing printers and
        // ThreadCount.
        if (bInitializePrinters)
        {
            // Cleared without the pool lock; during the start-up load the monitor loop has not
            // dispatched anything yet.
            PrinterNames.Clear();

            StringBuilder retValThreads = new StringBuilder(256);
            GetPrivateProfileString(ResourceLookup.et(-1876017465), ResourceLookup.et(-1876017910), ResourceLookup.et(-1876017860), retValThreads, 256, strSettingFilePath);

            int iRequestedCount;
            // Every branch below ends at the smallest of three values: the requested count, the
            // cap (3 when UseSystemPrinterLimit is true, else PrinterCountLimit) and the installed
            // printer count. Trial mode with 5 requested and 2 installed gives 2. Licensed with 8
            // requested, limit 4 and 6 installed gives 4. Licensed with 7 requested, limit 10 and
            // 5 installed gives 5. GetInstalledPrinterCount reads the registry again on each call.
            if (int.TryParse(retValThreads.ToString(), out iRequestedCount))
            {
                if (UseSystemPrinterLimit)
                {
                    if (iRequestedCount > 3)
                    {
                        if (3 > GetInstalledPrinterCount())
                        {
                            ThreadCount = GetInstalledPrinterCount();
                        }
                        else
                        {
                            ThreadCount = 3;
                        }
                    }
                    else if (iRequestedCount > GetInstalledPrinterCount())
                    {
                        ThreadCount = GetInstalledPrinterCount();
                    }
                    else
                    {
                        ThreadCount = iRequestedCount;
                    }
                }
                else if (iRequestedCount > PrinterCountLimit)
                {
                    if (PrinterCountLimit > GetInstalledPrinterCount())
                    {
                        ThreadCount = GetInstalledPrinterCount();
                    }
                    else
                    {
                        ThreadCount = PrinterCountLimit;
                    }
                }
                else if (PrinterCountLimit > GetInstalledPrinterCount())
                {
                    if (GetInstalledPrinterCount() > iRequestedCount)
                    {
                        ThreadCount = iRequestedCount;
                    }
                    else
                    {
                        ThreadCount = GetInstalledPrinterCount();
                    }
                }
                else
                {
                    ThreadCount = iRequestedCount;
                }
            }
            else
            {
                // A thread count that does not parse fails the load. When the key is missing, the
                // INI default passed above is parsed instead.
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876017868)), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876017949));
                return false;
            }

            WriteLog(ResourceLookup.et(-1876018094) + ThreadCount.ToString() + ResourceLookup.et(-1876018063) + PrinterCountLimit.ToString());
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876018094) + ThreadCount.ToString() + ResourceLookup.et(-1876018063) + PrinterCountLimit.ToString()), EventLogEntryType.Information);

            // The primary printer is always the first pool entry, and strPrimaryPrinter is taken
            // from it.
            PrinterNames.Add(PrinterName);

            strPrimaryPrinter = PrinterNames[0];

            // ValidatePrinterSettings reads ThreadCount, so it has to run after the count is
            // fixed.
            if (!ValidatePrinterSettings())
            {
                printerSetupFailed = true;
                return false;
            }

            StringBuilder retValProfile = new StringBuilder(512);
            // Profile name from a second INI section, read into a 512-character buffer, with a
            // default when the key is missing.
            GetPrivateProfileString(ResourceLookup.et(-1876018144), ResourceLookup.et(-1876020277), ResourceLookup.et(-1876020283), retValProfile, 512, strSettingFilePath);
            DefaultProfile = retValProfile.ToString();

            // An empty name, or one equal to the value compared here, means there is no default
            // profile.
            if (DefaultProfile.Length < 1 || DefaultProfile.Equals(ResourceLookup.et(-1876020322)))
            {
                DefaultProfile = string.Empty;
                WriteLog(ResourceLookup.et(-1876020291));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876020291)), EventLogEntryType.Information);
                HasDefaultProfile = false;
            }
            else if (HasProfile(DefaultProfile))
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876020399) + DefaultProfile), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876020399) + DefaultProfile);
                HasDefaultProfile = true;
            }
            else
            {
                // A name not found among the primary printer's profiles is logged and treated as
                // no default profile.
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876020415)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876020415));
                DefaultProfile = string.Empty;
                HasDefaultProfile = false;
            }

            // The profile folder comes from the registry. When it is missing, Path.Combine with an
            // empty folder yields just the file name, a relative path.
            string strProfileFile = Path.Combine(GetProfileDirectory(), ServiceName + ResourceLookup.et(-1876020467));

            // The primary printer always gets the profile file; the named default profile is
            // applied only to the extra printers below.
            IntPtr hDevMode = LoadBlackIceDEVMODE(strPrimaryPrinter);

            if (hDevMode == IntPtr.Zero)
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876020424) + strPrimaryPrinter + ResourceLookup.et(-1876020425)), EventLogEntryType.Error);

                WriteLog(ResourceLookup.et(-1876020424) + strPrimaryPrinter + ResourceLookup.et(-1876020425));
                printerSetupFailed = true;
                return false;
            }

            // The profile change reaches the printer only through the save call that follows; the
            // handle is released after that.
            ApplyProfileFile(strPrimaryPrinter, strProfileFile, hDevMode);

            SaveBlackIceDEVMODE(strPrimaryPrinter, hDevMode);

            ReleaseBlackIceDEVMODE(hDevMode);

            if (ThreadCount > 1)
            {
                // Creates printers 2 to ThreadCount from the primary printer's name; a printer
                // that already exists counts as added. Each gets the named default profile if one
                // was found, otherwise the same profile file as the primary, and joins the pool
                // after its settings are saved.
                for (int i = 2; i <= ThreadCount; i++)
                {
                    if (AddPrinter(strPrimaryPrinter + ResourceLookup.et(-1876018956) + i.ToString()))
                    {

                        IntPtr hdevMode1 = LoadBlackIceDEVMODE(strPrimaryPrinter + ResourceLookup.et(-1876018956) + i.ToString());
                        if (HasDefaultProfile)
                        {
                            ApplyProfile(strPrimaryPrinter + ResourceLookup.et(-1876018956) + i.ToString(), DefaultProfile, hdevMode1);
                        }
                        else
                        {
                            ApplyProfileFile(strPrimaryPrinter + ResourceLookup.et(-1876018956) + i.ToString(), strProfileFile, hdevMode1);
                        }

                        SaveBlackIceDEVMODE(strPrimaryPrinter + ResourceLookup.et(-1876018956) + i.ToString(), hdevMode1);
                        ReleaseBlackIceDEVMODE(hdevMode1);

                        PrinterNames.Add(strPrimaryPrinter + ResourceLookup.et(-1876018956) + i.ToString());

                    }
                    else
                    {
                        // A failed add stops setup. Names already added stay in the pool, and
                        // printerSetupFailed makes OnStop skip both the pool wait and the
                        // deletion.
                        printerSetupFailed = true;
                        return false;

                    }

                }
            }

            if (ThreadCount > 1)
            {
                WriteLog(ResourceLookup.et(-1876020513) + PrinterName);
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876020513) + PrinterName + ResourceLookup.et(-1876018286)), EventLogEntryType.Information);

                for (int i = 2; i <= ThreadCount; i++)
                {
                    WriteLog(ResourceLookup.et(-1876020513) + PrinterName + ResourceLookup.et(-1876018956) + i.ToString() + ResourceLookup.et(-1876018286));
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876020513) + PrinterName + ResourceLookup.et(-1876018956) + i.ToString() + ResourceLookup.et(-1876018286)), EventLogEntryType.Information);
                }
            }
            else if (ThreadCount == 1)
            {
                WriteLog(ResourceLookup.et(-1876020513) + PrinterName + ResourceLookup.et(-1876018286));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876020513) + PrinterName + ResourceLookup.et(-1876018286)), EventLogEntryType.Information);
            }
            else
            {
                // A ThreadCount below 1, for example from a requested count of 0, fails the load
                // here.
                WriteLog(ResourceLookup.et(-1876020488));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876020488)), EventLogEntryType.Information);
                return false;
            }
        }

        StringBuilder retValSubDir = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876020633), ResourceLookup.et(-1876020721), string.Empty, retValSubDir, 256, strSettingFilePath);

        int iSubDir;
        // Subfolder processing is on only for 1; 0, any other number or a missing key turns it
        // off. Only 1 reads options A and B, each true only for 1. When subfolders are off, A and
        // B keep their previous values, false on the first load.
        if (int.TryParse(retValSubDir.ToString(), out iSubDir))
        {
            if (iSubDir == 0)
            {
                bToProcessSubDir = false;
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876020696)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876020696));
            }
            else if (iSubDir == 1)
            {
                bToProcessSubDir = true;
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876020791)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876020791));

                StringBuilder retValOptionA = new StringBuilder(256);
                GetPrivateProfileString(ResourceLookup.et(-1876020633), ResourceLookup.et(-1876020753), string.Empty, retValOptionA, 256, strSettingFilePath);

                int iOptionA;
                if (int.TryParse(retValOptionA.ToString(), out iOptionA))
                {
                    if (iOptionA == 0)
                    {
                        bSubDirOptionA = false;
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876020851)), EventLogEntryType.Information);
                        WriteLog(ResourceLookup.et(-1876020851));
                    }
                    else if (iOptionA == 1)
                    {
                        bSubDirOptionA = true;
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876020825)), EventLogEntryType.Information);
                        WriteLog(ResourceLookup.et(-1876020825));
                    }
                    else
                    {
                        bSubDirOptionA = false;
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876020851)), EventLogEntryType.Information);
                        WriteLog(ResourceLookup.et(-1876020851));
                    }
                }
                else
                {
                    bSubDirOptionA = false;
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876020851)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876020851));
                }

                StringBuilder retValOptionB = new StringBuilder(256);
                GetPrivateProfileString(ResourceLookup.et(-1876020633), ResourceLookup.et(-1876020866), string.Empty, retValOptionB, 256, strSettingFilePath);

                int iOptionB;
                if (int.TryParse(retValOptionB.ToString(), out iOptionB))
                {
                    if (iOptionB == 0)
                    {
                        bSubDirOptionB = false;
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876020963)), EventLogEntryType.Information);
                        WriteLog(ResourceLookup.et(-1876020963));
                    }
                    else if (iOptionB == 1)
                    {
                        bSubDirOptionB = true;
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876020939)), EventLogEntryType.Information);
                        WriteLog(ResourceLookup.et(-1876020939));
                    }
                    else
                    {
                        bSubDirOptionB = false;
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876020963)), EventLogEntryType.Information);
                        WriteLog(ResourceLookup.et(-1876020963));
                    }
                }
                else
                {
                    bSubDirOptionB = false;
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876020963)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876020963));
                }
            }
            else
            {
                bToProcessSubDir = false;
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876020696)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876020696));
            }
        }
        else
        {
            bToProcessSubDir = false;
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876020696)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876020696));
        }

        StringBuilder retValFolderOption = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876020633), ResourceLookup.et(-1876021054), string.Empty, retValFolderOption, 256, strSettingFilePath);

        int iFolderOption;
        // The folder option is true only for 1; any other value or a missing key gives false.
        if (int.TryParse(retValFolderOption.ToString(), out iFolderOption))
        {
            if (iFolderOption == 0)
            {
                bFolderOption = false;
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021009)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021009));
            }
            else if (iFolderOption == 1)
            {
                bFolderOption = true;
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021071)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021071));
            }
            else
            {
                bFolderOption = false;
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021009)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021009));
            }
        }
        else
        {
            bFolderOption = false;
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876021009)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876021009));
        }

        StringBuilder retValInput = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876017465), ResourceLookup.et(-1876021128), string.Empty, retValInput, 256, strSettingFilePath);
        // Trailing separators are trimmed before expansion, so C:\In\ and C:\In give the same
        // watched path and the same result in the parent checks below.
        strOutputPath = retValInput.ToString().TrimEnd(Path.DirectorySeparatorChar);

        // An empty watched-folder setting fails the load.
        if (strOutputPath.Length < 1)
        {
            WriteLog(ResourceLookup.et(-1876021146) + strSettingFilePath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876021146) + strSettingFilePath), EventLogEntryType.Error);
            return false;
        }

        strOutputPath = Environment.ExpandEnvironmentVariables(strOutputPath.Replace(ResourceLookup.et(-1876017499), ResourceLookup.et(-1876017582)).Replace(ResourceLookup.et(-1876017590), ResourceLookup.et(-1876017582)));

        if ((strOutputPath.Contains(ResourceLookup.et(-1876017597)) || strOutputPath.Contains(ResourceLookup.et(-1876017541)) || strOutputPath.Contains(ResourceLookup.et(-1876017549)) || strOutputPath.Contains(ResourceLookup.et(-1876017560)) || strOutputPath.Contains(ResourceLookup.et(-1876017568)) || strOutputPath.Contains(ResourceLookup.et(-1876017640)) || strOutputPath.Contains(ResourceLookup.et(-1876017648))))
        {
            WriteLog(ResourceLookup.et(-1876021200));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876018784) + ServiceName + ResourceLookup.et(-1876019282) + strOutputPath + ResourceLookup.et(-1876019346)), EventLogEntryType.Error);
            return false;
        }

        if (!(Directory.Exists(strOutputPath)) && (EnsureDirectoryExists(strOutputPath) == false))
        {
            WriteLog(ResourceLookup.et(-1876019504) + strOutputPath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876019504) + strOutputPath), EventLogEntryType.Error);
            return false;
        }

        // With subfolders on, listing every subfolder recursively proves the whole tree can be
        // read, and any access error fails the load. Without subfolders only the folder's own ACL
        // is checked.
        if (bToProcessSubDir == true)
        {
            try
            {
                Directory.GetDirectories(strOutputPath, ResourceLookup.et(-1876017560), SearchOption.AllDirectories);
            }
            catch (Exception ex)
            {
                WriteLog(ResourceLookup.et(-1876019473) + strOutputPath + ResourceLookup.et(-1876018866) + ex.Message);
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876019473) + strOutputPath + ResourceLookup.et(-1876018866) + ex.Message), EventLogEntryType.Error);
                return false;
            }
        }
        else if (!checkAccessRights(strOutputPath))
        {
            WriteLog(ResourceLookup.et(-1876019473) + strOutputPath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876019473) + strOutputPath), EventLogEntryType.Error);
            return false;
        }

        // Gives the watched folder's full path for the parent checks on the three output folders.
        DirectoryInfo directoryInfo = new DirectoryInfo(strOutputPath);
        log_To_EventViewer(string.Format(ResourceLookup.et(-1876019525) + strOutputPath), EventLogEntryType.Information);
        WriteLog(ResourceLookup.et(-1876019525) + strOutputPath);

        StringBuilder retVal2 = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876017465), ResourceLookup.et(-1876019545), string.Empty, retVal2, 256, strSettingFilePath);
        strSuccessPath = retVal2.ToString().TrimEnd(Path.DirectorySeparatorChar);

        if (strSuccessPath.Length < 1)
        {
            WriteLog(ResourceLookup.et(-1876019635) + strSettingFilePath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876019635) + strSettingFilePath), EventLogEntryType.Error);
            return false;
        }

        strSuccessPath = Environment.ExpandEnvironmentVariables(strSuccessPath.Replace(ResourceLookup.et(-1876017499), ResourceLookup.et(-1876017582)).Replace(ResourceLookup.et(-1876017590), ResourceLookup.et(-1876017582)));

        if ((strSuccessPath.Contains(ResourceLookup.et(-1876017597)) || strSuccessPath.Contains(ResourceLookup.et(-1876017541)) || strSuccessPath.Contains(ResourceLookup.et(-1876017549)) || strSuccessPath.Contains(ResourceLookup.et(-1876017560)) || strSuccessPath.Contains(ResourceLookup.et(-1876017568)) || strSuccessPath.Contains(ResourceLookup.et(-1876017640)) || strSuccessPath.Contains(ResourceLookup.et(-1876017648))))
        {
            WriteLog(ResourceLookup.et(-1876019681));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876018784) + ServiceName + ResourceLookup.et(-1876019811) + strSuccessPath + ResourceLookup.et(-1876019346)), EventLogEntryType.Error);
            return false;
        }

        // With recursive watching, a success folder directly inside the watched folder would
        // belong to the watched tree, so it is refused. Only the direct parent is compared.
        if (bToProcessSubDir == true)
        {
            DirectoryInfo successDirectory = new DirectoryInfo(strSuccessPath);
            if (successDirectory.Parent.FullName == directoryInfo.FullName)
            {
                log_To_EventViewer(ResourceLookup.et(-1876019803), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876019803));
                return false;
            }
        }

        // EnsureDirectoryExists may replace strSuccessPath with the created folder's full path;
        // the error and backup paths are not rewritten that way.
        if (!(Directory.Exists(strSuccessPath)) && (EnsureDirectoryExists(strSuccessPath) == false))
        {
            WriteLog(ResourceLookup.et(-1876019957) + strSuccessPath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876019957) + strSuccessPath), EventLogEntryType.Error);
            return false;
        }

        if (!checkAccessRights(strSuccessPath))
        {
            WriteLog(ResourceLookup.et(-1876019930) + strSuccessPath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876019930) + strSuccessPath), EventLogEntryType.Error);
            return false;
        }
        log_To_EventViewer(string.Format(ResourceLookup.et(-1876019982) + strSuccessPath), EventLogEntryType.Information);
        WriteLog(ResourceLookup.et(-1876019982) + strSuccessPath);

        StringBuilder retVal4 = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876017465), ResourceLookup.et(-1876020066), string.Empty, retVal4, 256, strSettingFilePath);
        strErrPath = retVal4.ToString().TrimEnd(Path.DirectorySeparatorChar);

        if (strErrPath.Length < 1)
        {
            WriteLog(ResourceLookup.et(-1876020095) + strSettingFilePath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876020095) + strSettingFilePath), EventLogEntryType.Error);
            return false;
        }

        strErrPath = Environment.ExpandEnvironmentVariables(strErrPath.Replace(ResourceLookup.et(-1876017499), ResourceLookup.et(-1876017582)).Replace(ResourceLookup.et(-1876017590), ResourceLookup.et(-1876017582)));

        if ((strErrPath.Contains(ResourceLookup.et(-1876017597)) || strErrPath.Contains(ResourceLookup.et(-1876017541)) || strErrPath.Contains(ResourceLookup.et(-1876017549)) || strErrPath.Contains(ResourceLookup.et(-1876017560)) || strErrPath.Contains(ResourceLookup.et(-1876017568)) || strErrPath.Contains(ResourceLookup.et(-1876017640)) || strErrPath.Contains(ResourceLookup.et(-1876017648))))
        {
            WriteLog(ResourceLookup.et(-1876020132));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876018784) + ServiceName + ResourceLookup.et(-1876022305) + strErrPath + ResourceLookup.et(-1876019346)), EventLogEntryType.Error);
            return false;
        }

        // Same one-level parent check as for the success folder.
        if (bToProcessSubDir == true)
        {
            DirectoryInfo failedDirectory = new DirectoryInfo(strErrPath);
            if (failedDirectory.Parent.FullName == directoryInfo.FullName)
            {
                log_To_EventViewer(ResourceLookup.et(-1876022304), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876022304));
                return false;
            }
        }

        if (!(Directory.Exists(strErrPath)) && (EnsureDirectoryExists(strErrPath) == false))
        {
            WriteLog(ResourceLookup.et(-1876022445) + strErrPath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876022445) + strErrPath), EventLogEntryType.Error);
            return false;
        }

        if (!checkAccessRights(strErrPath))
        {
            WriteLog(ResourceLookup.et(-1876022421) + strErrPath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876022421) + strErrPath), EventLogEntryType.Error);
            return false;
        }
        WriteLog(ResourceLookup.et(-1876022528) + strErrPath);
        log_To_EventViewer(string.Format(ResourceLookup.et(-1876022528) + strErrPath), EventLogEntryType.Information);

        StringBuilder retVal5 = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876017465), ResourceLookup.et(-1876022487), string.Empty, retVal5, 256, strSettingFilePath);
        strBackupPath = retVal5.ToString().TrimEnd(Path.DirectorySeparatorChar);

        if (strBackupPath.Length < 1)
        {
            WriteLog(ResourceLookup.et(-1876022569) + strSettingFilePath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876022569) + strSettingFilePath), EventLogEntryType.Error);
            return false;
        }

        strBackupPath = Environment.ExpandEnvironmentVariables(strBackupPath.Replace(ResourceLookup.et(-1876017499), ResourceLookup.et(-1876017582)).Replace(ResourceLookup.et(-1876017590), ResourceLookup.et(-1876017582)));

        if ((strBackupPath.Contains(ResourceLookup.et(-1876017597)) || strBackupPath.Contains(ResourceLookup.et(-1876017541)) || strBackupPath.Contains(ResourceLookup.et(-1876017549)) || strBackupPath.Contains(ResourceLookup.et(-1876017560)) || strBackupPath.Contains(ResourceLookup.et(-1876017568)) || strBackupPath.Contains(ResourceLookup.et(-1876017640)) || strBackupPath.Contains(ResourceLookup.et(-1876017648))))
        {
            WriteLog(ResourceLookup.et(-1876022559));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876018784) + ServiceName + ResourceLookup.et(-1876022756) + strBackupPath + ResourceLookup.et(-1876019346)), EventLogEntryType.Error);
            return false;
        }

        // Same one-level parent check for the backup folder.
        if (bToProcessSubDir == true)
        {
            DirectoryInfo backupDirectory = new DirectoryInfo(strBackupPath);
            if (backupDirectory.Parent.FullName == directoryInfo.FullName)
            {
                log_To_EventViewer(ResourceLookup.et(-1876022819), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876022819));
                return false;
            }
        }

        if (!(Directory.Exists(strBackupPath)) && (EnsureDirectoryExists(strBackupPath) == false))
        {
            WriteLog(ResourceLookup.et(-1876022856) + strBackupPath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876022856) + strBackupPath), EventLogEntryType.Error);
            return false;
        }

        if (!checkAccessRights(strBackupPath))
        {
            WriteLog(ResourceLookup.et(-1876022953) + strBackupPath);
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876022953) + strBackupPath), EventLogEntryType.Error);
            return false;
        }
        log_To_EventViewer(string.Format(ResourceLookup.et(-1876022941) + strBackupPath), EventLogEntryType.Information);
        WriteLog(ResourceLookup.et(-1876022941) + strBackupPath);

        StringBuilder retValSchedule = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876023025), ResourceLookup.et(-1876018413), string.Empty, retValSchedule, 256, strSettingFilePath);

        short iSchedule;
        // An unparsable schedule fails the load. An out-of-range number only logs, sets
        // scheduleType to 0 and continues without calling schedule.ScheduleType, so the schedule
        // object keeps whatever type it already had.
        if (short.TryParse(retValSchedule.ToString(), out iSchedule))
        {
            if (iSchedule < 0 || iSchedule > 4)
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876022987)), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876022987));
                scheduleType = 0;
            }
            else
            {
                scheduleType = iSchedule;
                string strScheduleName = string.Empty;
                if (scheduleType == 0)
                {
                    strScheduleName = ResourceLookup.et(-1876023069);
                }
                else if (scheduleType == 1)
                {
                    strScheduleName = ResourceLookup.et(-1876023138);
                }
                else if (scheduleType == 2)
                {
                    strScheduleName = ResourceLookup.et(-1876023159);
                }
                else if (scheduleType == 3)
                {
                    strScheduleName = ResourceLookup.et(-1876023163);
                }
                else if (scheduleType == 4)
                {
                    strScheduleName = ResourceLookup.et(-1876023114);
                }
                schedule.ScheduleType(scheduleType);
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876023136) + strScheduleName), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876023136) + strScheduleName);
            }
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876022987)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876022987));
            scheduleType = 0;
            return false;
        }

        // Type 0 reads nothing more. Type 1 needs a start date and time, with optional end date
        // and time. Type 2 needs only times. Type 3 needs a days mask and times. Type 4 needs a
        // day-of-month mask and times, or a week mask, a days mask and times, depending on
        // ReadScheduleBasis. Each Read method resets scheduleType to 0 on a bad value and returns
        // false, which fails the load.
        switch (scheduleType)
        {
            case 1:
                if (!ReadStartDate())
                    return false;
                if (!ReadStartTime())
                    return false;
                if (!ReadEndDate())
                    return false;
                if (!ReadEndTime())
                    return false;
                schedule.StartDate(dtStartDate);
                schedule.StartTime(dtStartTime);
                // An end date left at MaxValue means none was set, so the window ends on the start
                // date.
                if (dtEndDate == DateTime.MaxValue)
                {
                    schedule.EndDate(dtStartDate);
                }
                else
                {
                    schedule.EndDate(dtEndDate);
                }
                // dtEndTime may still be MaxValue when no end time was given, and it is passed on
                // as is.
                schedule.EndTime(dtEndTime);
                break;
            case 2:
                if (!ReadStartTime())
                    return false;
                if (!ReadEndTime())
                    return false;
                schedule.StartTime(dtStartTime);
                schedule.EndTime(dtEndTime);
                break;
            case 3:
                if (!ReadDaysMask())
                    return false;
                if (!ReadStartTime())
                    return false;
                if (!ReadEndTime())
                    return false;
                schedule.StartTime(dtStartTime);
                schedule.EndTime(dtEndTime);
                schedule.DaysMask(strDaysMask);
                break;
            case 4:
                // ReadScheduleBasis returns 0 or 1, or 3 for any unreadable basis, which falls to
                // the final else and fails the load.
                short iBasis = ReadScheduleBasis();
                if (iBasis == 0)
                {
                    if (!ReadDayOfMonthMask())
                        return false;
                    if (!ReadStartTime())
                        return false;
                    if (!ReadEndTime())
                        return false;
                    schedule.IsWeekBased(bIsWeekBased);
                    schedule.StartTime(dtStartTime);
                    schedule.EndTime(dtEndTime);
                    schedule.DayOfMonthMask(strDayOfMonthMask);
                }
                else if (iBasis == 1)
                {
                    if (!ReadWeekMask())
                        return false;
                    if (!ReadDaysMask())
                        return false;
                    if (!ReadStartTime())
                        return false;
                    if (!ReadEndTime())
                        return false;
                    schedule.IsWeekBased(bIsWeekBased);
                    schedule.StartTime(dtStartTime);
                    schedule.EndTime(dtEndTime);
                    schedule.WeekMask(strWeekMask);
                    schedule.DaysMask(strDaysMask);
                }
                else
                {
                    return false;
                }
                break;
        }

        // The allowed list is rebuilt from scratch on every load. The first three groups need
        // their SystemChecker tier to be 2, the fourth needs 1 or 2, the next two need a presence
        // check, and the rest need only their INI flag. A flag that is missing, or not 0 or 1,
        // logs an error and counts as off without failing the load.
        allowedExtensions.Clear();
        SystemChecker profileChecker = new SystemChecker();

        if (profileChecker.GetFirstVersionTier() == 2)
        {
            if (ReadFeatureFlag(ResourceLookup.et(-1876023224)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876023184));
                allowedExtensions.Add(ResourceLookup.et(-1876023188));
                allowedExtensions.Add(ResourceLookup.et(-1876023272));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876023273)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876023273));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021291)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021291));
            }
            if (ReadFeatureFlag(ResourceLookup.et(-1876021368)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876021328));
                allowedExtensions.Add(ResourceLookup.et(-1876021332));
                allowedExtensions.Add(ResourceLookup.et(-1876021416));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021417)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021417));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021483)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021483));
            }
            if (ReadFeatureFlag(ResourceLookup.et(-1876021560)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876021514));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021523)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021523));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021582)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021582));
            }
            if (ReadFeatureFlag(ResourceLookup.et(-1876021696)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876021647));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021652)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021652));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021756)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021756));
            }
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876021795)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876021795));
        }

        if (profileChecker.GetSecondVersionTier() == 2)
        {
            if (ReadFeatureFlag(ResourceLookup.et(-1876021904)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876021991));
                allowedExtensions.Add(ResourceLookup.et(-1876021995));
                allowedExtensions.Add(ResourceLookup.et(-1876022015));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876021956)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876021956));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876022029)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876022029));
            }
            if (ReadFeatureFlag(ResourceLookup.et(-1876022089)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876022180));
                allowedExtensions.Add(ResourceLookup.et(-1876022200));
                allowedExtensions.Add(ResourceLookup.et(-1876022204));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876022157)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876022157));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876022218)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876022218));
            }
            if (ReadFeatureFlag(ResourceLookup.et(-1876024342)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876024427));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876024447)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876024447));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876024509)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876024509));
            }
            if (ReadFeatureFlag(ResourceLookup.et(-1876024574)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876024529));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876024614)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876024614));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876024594)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876024594));
            }
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876024653)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876024653));
        }

        if (profileChecker.GetThirdVersionTier() == 2)
        {
            if (ReadFeatureFlag(ResourceLookup.et(-1876024879)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876024841));
                allowedExtensions.Add(ResourceLookup.et(-1876024861));
                allowedExtensions.Add(ResourceLookup.et(-1876024929));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876024950)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876024950));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876025018)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876025018));
            }
            if (ReadFeatureFlag(ResourceLookup.et(-1876025037)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876025127));
                allowedExtensions.Add(ResourceLookup.et(-1876025131));
                allowedExtensions.Add(ResourceLookup.et(-1876025151));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876025092)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876025092));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876025168)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876025168));
            }
            if (ReadFeatureFlag(ResourceLookup.et(-1876025227)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876025321));
                allowedExtensions.Add(ResourceLookup.et(-1876025341));
                allowedExtensions.Add(ResourceLookup.et(-1876025281));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876025302)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876025302));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876023326)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876023326));
            }
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876023461)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876023461));
        }

        short iCheckerState = profileChecker.GetFourthVersionTier();
        if (iCheckerState == 1 || iCheckerState == 2)
        {
            if (ReadFeatureFlag(ResourceLookup.et(-1876023596)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876023556));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876023573)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876023573));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876023619)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876023619));
            }
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876023740)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876023740));
        }

        if (profileChecker.HasInstalledComponents())
        {
            if (ReadFeatureFlag(ResourceLookup.et(-1876023813)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876023825));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876023910)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876023910));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876023887)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876023887));
            }
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876023987)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876023987));
        }

        if (profileChecker.IsKeyPresent())
        {
            if (ReadFeatureFlag(ResourceLookup.et(-1876024120)))
            {
                allowedExtensions.Add(ResourceLookup.et(-1876024077));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876024082)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876024082));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876024136)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876024136));
            }
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876024245)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876024245));
        }

        if (ReadFeatureFlag(ResourceLookup.et(-1876026416)))
        {
            allowedExtensions.Add(ResourceLookup.et(-1876026426));
            allowedExtensions.Add(ResourceLookup.et(-1876026371));
            allowedExtensions.Add(ResourceLookup.et(-1876026391));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026396)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026396));
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026456)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026456));
        }

        if (ReadFeatureFlag(ResourceLookup.et(-1876026499)))
        {
            allowedExtensions.Add(ResourceLookup.et(-1876026525));
            allowedExtensions.Add(ResourceLookup.et(-1876026594));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026614)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026614));
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026587)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026587));
        }

        if (ReadFeatureFlag(ResourceLookup.et(-1876026635)))
        {
            allowedExtensions.Add(ResourceLookup.et(-1876026726));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026735)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026735));
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026697)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026697));
        }

        if (ReadFeatureFlag(ResourceLookup.et(-1876026806)))
        {
            allowedExtensions.Add(ResourceLookup.et(-1876026757));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026762)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026762));
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026860)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026860));
        }

        if (ReadFeatureFlag(ResourceLookup.et(-1876026837)))
        {
            allowedExtensions.Add(ResourceLookup.et(-1876026920));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026921)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026921));
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026891)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026891));
        }

        if (ReadFeatureFlag(ResourceLookup.et(-1876027000)))
        {
            allowedExtensions.Add(ResourceLookup.et(-1876026948));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876026965)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876026965));
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876027060)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876027060));
        }

        if (ReadFeatureFlag(ResourceLookup.et(-1876027034)))
        {
            allowedExtensions.Add(ResourceLookup.et(-1876027113));
            allowedExtensions.Add(ResourceLookup.et(-1876027134));
            allowedExtensions.Add(ResourceLookup.et(-1876027074));
            allowedExtensions.Add(ResourceLookup.et(-1876027083));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876027098)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876027098));
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876027156)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876027156));
        }

        // This flag also requires three print settings: a print option of 0, 1 or 2, and flags A
        // and B of 0 or 1. Any other value, or a missing key, fails the load.
        if (ReadFeatureFlag(ResourceLookup.et(-1876027221)))
        {
            allowedExtensions.Add(ResourceLookup.et(-1876027303));
            allowedExtensions.Add(ResourceLookup.et(-1876027308));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876027325)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876027325));

            StringBuilder retValPrintOption = new StringBuilder(256);
            GetPrivateProfileString(ResourceLookup.et(-1876027363), ResourceLookup.et(-1876027386), string.Empty, retValPrintOption, 256, strSettingFilePath);

            short iOption;
            if (short.TryParse(retValPrintOption.ToString(), out iOption))
            {
                if (iOption == 0)
                {
                    iPrintOption = 0;
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876027337)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876027337));
                }
                else if (iOption == 1)
                {
                    iPrintOption = 1;
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876025369)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876025369));
                }
                else if (iOption == 2)
                {
                    iPrintOption = 2;
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876025508)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876025508));
                }
                else
                {
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876025590)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876025782));
                    return false;
                }
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876025974)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876026011));
                return false;
            }

            StringBuilder retValOptionA = new StringBuilder(256);
            GetPrivateProfileString(ResourceLookup.et(-1876027363), ResourceLookup.et(-1876026132), string.Empty, retValOptionA, 256, strSettingFilePath);

            short iFlagA;
            if (short.TryParse(retValOptionA.ToString(), out iFlagA))
            {
                if (iFlagA == 0)
                {
                    bPrintOptionA = false;
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876026216)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876026216));
                }
                else if (iFlagA == 1)
                {
                    bPrintOptionA = true;
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876026297)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876026297));
                }
                else
                {
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876028455)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876028587));
                    return false;
                }
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876028735)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876028837));
                return false;
            }

            StringBuilder retValOptionB = new StringBuilder(256);
            GetPrivateProfileString(ResourceLookup.et(-1876027363), ResourceLookup.et(-1876028867), string.Empty, retValOptionB, 256, strSettingFilePath);

            short iFlagB;
            if (short.TryParse(retValOptionB.ToString(), out iFlagB))
            {
                if (iFlagB == 0)
                {
                    bPrintOptionB = false;
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876028892)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876028892));
                }
                else if (iFlagB == 1)
                {
                    bPrintOptionB = true;
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876028993)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876028993));
                }
                else
                {
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876029228)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876029409));
                    return false;
                }
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876027482)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876027593));
                return false;
            }
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876027772)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876027772));
        }

        if (ReadFeatureFlag(ResourceLookup.et(-1876027817)))
        {
            allowedExtensions.Add(ResourceLookup.et(-1876027777));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876027798)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876027798));
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876027899)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876027899));
        }

        StringBuilder retValMode = new StringBuilder(256);
        // The mode defaults to the value used for 0. 0 means no mail, 1 uses MapiSession, and 2
        // uses SMTP with the settings read below.
        GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876027918), ResourceLookup.et(-1876019175), retValMode, 256, strSettingFilePath);

        int iMode;
        // A mode that does not parse, or is not 0, 1 or 2, sets OutputMode to 0, clears
        // EmailEnabled and fails the load.
        if (int.TryParse(retValMode.ToString(), out iMode))
        {
            if (iMode == 0 || iMode == 1 || iMode == 2)
            {
                OutputMode = iMode;
                // Modes 1 and 2 share the recipient, subject and error-only settings; only mode 2
                // reads the SMTP server settings further down.
                if (iMode == 1 || iMode == 2)
                {
                    // One validator instance checks every address read below.
                    AddressValidator addressValidator = new AddressValidator();

                    StringBuilder retValTo = new StringBuilder(256);
                    GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876027930), string.Empty, retValTo, 256, strSettingFilePath);
                    // The To address must be 5 to 126 characters long and pass AddressValidator.
                    // Length is the length of the text the API wrote into the buffer.
                    if (retValTo.Length > 4 && retValTo.Length < 127)
                    {
                        if (addressValidator.IsValid(retValTo.ToString()))
                        {
                            ToAddress = retValTo.ToString();
                        }
                        else
                        {
                            log_To_EventViewer(string.Format(ResourceLookup.et(-1876028015)), EventLogEntryType.Error);
                            WriteLog(ResourceLookup.et(-1876028015));
                            EmailEnabled = false;
                            return false;
                        }
                    }
                    else
                    {
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876028052)), EventLogEntryType.Error);
                        WriteLog(ResourceLookup.et(-1876028052));
                        return false;
                    }

                    StringBuilder retValCc = new StringBuilder(256);
                    GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876028235), string.Empty, retValCc, 256, strSettingFilePath);
                    // Cc is optional. Up to 3 characters counts as no Cc and leaves CcAddress as
                    // it was; 4 to 126 characters must validate; 127 or more fails. Bcc below
                    // follows the same rule.
                    if (retValCc.Length < 127)
                    {
                        if (retValCc.Length > 3)
                        {
                            if (addressValidator.IsValid(retValCc.ToString()))
                            {
                                CcAddress = retValCc.ToString();
                            }
                            else
                            {
                                log_To_EventViewer(string.Format(ResourceLookup.et(-1876028252)), EventLogEntryType.Error);
                                WriteLog(ResourceLookup.et(-1876028252));
                                EmailEnabled = false;
                                return false;
                            }
                        }
                    }
                    else
                    {
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876028409)), EventLogEntryType.Error);
                        WriteLog(ResourceLookup.et(-1876028409));
                        EmailEnabled = false;
                        return false;
                    }

                    StringBuilder retValBcc = new StringBuilder(256);
                    GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876030630), string.Empty, retValBcc, 256, strSettingFilePath);
                    if (retValBcc.Length < 127)
                    {
                        if (retValBcc.Length > 3)
                        {
                            if (addressValidator.IsValid(retValBcc.ToString()))
                            {
                                BccAddress = retValBcc.ToString();
                            }
                            else
                            {
                                log_To_EventViewer(string.Format(ResourceLookup.et(-1876030646)), EventLogEntryType.Error);
                                WriteLog(ResourceLookup.et(-1876030646));
                                EmailEnabled = false;
                                return false;
                            }
                        }
                    }
                    else
                    {
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876030677)), EventLogEntryType.Error);
                        WriteLog(ResourceLookup.et(-1876030677));
                        EmailEnabled = false;
                        return false;
                    }

                    StringBuilder retValSubject = new StringBuilder(256);
                    GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876030897), string.Empty, retValSubject, 256, strSettingFilePath);
                    // The subject must be shorter than 63 characters; an empty subject is
                    // accepted.
                    if (retValSubject.Length < 63)
                    {
                        MailSubject = retValSubject.ToString();
                    }
                    else
                    {
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876030861)), EventLogEntryType.Error);
                        WriteLog(ResourceLookup.et(-1876030861));
                        EmailEnabled = false;
                        return false;
                    }

                    StringBuilder retValErrorOnly = new StringBuilder(256);
                    GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876030994), string.Empty, retValErrorOnly, 256, strSettingFilePath);
                    // Compared in lower case against two accepted values: the first turns
                    // error-only mode on, the second turns it off. Anything else, a missing key
                    // included, fails the load without clearing EmailEnabled.
                    if (retValErrorOnly.ToString().ToLower() == ResourceLookup.et(-1876031081) || retValErrorOnly.ToString().ToLower() == ResourceLookup.et(-1876031091))
                    {
                        if (retValErrorOnly.ToString().ToLower() == ResourceLookup.et(-1876031081))
                        {
                            ErrorOnlyNotifications = true;
                        }
                        else
                        {
                            ErrorOnlyNotifications = false;
                        }
                    }
                    else
                    {
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876031046)), EventLogEntryType.Error);
                        WriteLog(ResourceLookup.et(-1876031046));
                        return false;
                    }

                    if (OutputMode == 1)
                    {
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876031170)), EventLogEntryType.Information);
                        WriteLog(ResourceLookup.et(-1876031170));
                    }

                    if (iMode == 2)
                    {
                        // SMTP host 4 to 126 characters; port 1 to 65535, with an INI default when
                        // missing; display name shorter than 63 characters; sender 5 to 126
                        // characters and valid; user name 4 to 63 characters. Each failure clears
                        // EmailEnabled and fails the load.
                        StringBuilder retValHost = new StringBuilder(256);
                        GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876031266), string.Empty, retValHost, 256, strSettingFilePath);
                        if (retValHost.Length > 3 && retValHost.Length < 127)
                        {
                            SmtpHost = retValHost.ToString();
                        }
                        else
                        {
                            log_To_EventViewer(string.Format(ResourceLookup.et(-1876031284)), EventLogEntryType.Error);
                            WriteLog(ResourceLookup.et(-1876031284));
                            EmailEnabled = false;
                            return false;
                        }

                        StringBuilder retValPort = new StringBuilder(256);
                        // A port that does not parse or is outside 1 to 65535 fails; the default
                        // passed here applies only when the key is missing.
                        GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876031433), ResourceLookup.et(-1876031449), retValPort, 256, strSettingFilePath);

                        int iPort;
                        if (int.TryParse(retValPort.ToString(), out iPort))
                        {
                            if (iPort > 0 && iPort < 65536)
                            {
                                SmtpPort = iPort;
                            }
                            else
                            {
                                log_To_EventViewer(string.Format(ResourceLookup.et(-1876029475)), EventLogEntryType.Error);
                                WriteLog(ResourceLookup.et(-1876029475));
                                EmailEnabled = false;
                                return false;
                            }
                        }
                        else
                        {
                            log_To_EventViewer(string.Format(ResourceLookup.et(-1876029475)), EventLogEntryType.Error);
                            WriteLog(ResourceLookup.et(-1876029475));
                            EmailEnabled = false;
                            return false;
                        }

                        StringBuilder retValFromName = new StringBuilder(256);
                        GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876029600), string.Empty, retValFromName, 256, strSettingFilePath);
                        if (retValFromName.Length < 63)
                        {
                            FromDisplayName = retValFromName.ToString();
                        }
                        else
                        {
                            log_To_EventViewer(string.Format(ResourceLookup.et(-1876029685)), EventLogEntryType.Error);
                            WriteLog(ResourceLookup.et(-1876029685));
                            EmailEnabled = false;
                            return false;
                        }

                        StringBuilder retValFrom = new StringBuilder(256);
                        GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876029783), string.Empty, retValFrom, 256, strSettingFilePath);
                        if (retValFrom.Length > 4 && retValFrom.Length < 127)
                        {
                            if (addressValidator.IsValid(retValFrom.ToString()))
                            {
                                FromAddress = retValFrom.ToString();
                            }
                            else
                            {
                                log_To_EventViewer(string.Format(ResourceLookup.et(-1876029871)), EventLogEntryType.Error);
                                WriteLog(ResourceLookup.et(-1876029871));
                                EmailEnabled = false;
                                return false;
                            }
                        }
                        else
                        {
                            log_To_EventViewer(string.Format(ResourceLookup.et(-1876029928)), EventLogEntryType.Error);
                            WriteLog(ResourceLookup.et(-1876029928));
                            EmailEnabled = false;
                            return false;
                        }

                        StringBuilder retValUser = new StringBuilder(256);
                        GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876030122), string.Empty, retValUser, 256, strSettingFilePath);
                        if (retValUser.Length > 3 && retValUser.Length < 64)
                        {
                            SmtpUserName = retValUser.ToString();
                        }
                        else
                        {
                            log_To_EventViewer(string.Format(ResourceLookup.et(-1876030086)), EventLogEntryType.Error);
                            WriteLog(ResourceLookup.et(-1876030086));
                            EmailEnabled = false;
                            return false;
                        }

                        // When the value read into retValEncryptedPwd is longer than 3 characters,
                        // it goes through StateMarker.ConvertPassword and is used. Only otherwise
                        // is the second key read and used as is, and it must then be 4 to 63
                        // characters long.
                        StateMarker stateMarker = new StateMarker();
                        StringBuilder retValEncryptedPwd = new StringBuilder(256);
                        GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876030298), string.Empty, retValEncryptedPwd, 256, strSettingFilePath);
                        if (retValEncryptedPwd.Length > 3)
                        {
                            SmtpPassword = stateMarker.ConvertPassword(retValEncryptedPwd.ToString(), true);
                        }
                        else
                        {
                            StringBuilder retValPwd = new StringBuilder(256);
                            GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876030398), string.Empty, retValPwd, 256, strSettingFilePath);
                            if (retValPwd.Length > 3 && retValPwd.Length < 64)
                            {
                                SmtpPassword = retValPwd.ToString();
                            }
                            else
                            {
                                log_To_EventViewer(string.Format(ResourceLookup.et(-1876030346)), EventLogEntryType.Error);
                                WriteLog(ResourceLookup.et(-1876030346));
                                EmailEnabled = false;
                                return false;
                            }
                        }

                        StringBuilder retValSsl = new StringBuilder(256);
                        GetPrivateProfileString(ResourceLookup.et(-1876027947), ResourceLookup.et(-1876032676), string.Empty, retValSsl, 256, strSettingFilePath);
                        // SSL uses the same two accepted values as the error-only setting: the
                        // first turns SSL on.
                        if (retValSsl.ToString().ToLower() == ResourceLookup.et(-1876031081) || retValSsl.ToString().ToLower() == ResourceLookup.et(-1876031091))
                        {
                            if (retValSsl.ToString().ToLower() == ResourceLookup.et(-1876031081))
                            {
                                SmtpUseSsl = true;
                            }
                            else
                            {
                                SmtpUseSsl = false;
                            }
                        }
                        else
                        {
                            log_To_EventViewer(string.Format(ResourceLookup.et(-1876032698)), EventLogEntryType.Error);
                            WriteLog(ResourceLookup.et(-1876032698));
                            EmailEnabled = false;
                            return false;
                        }

                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876032825)), EventLogEntryType.Information);
                        WriteLog(ResourceLookup.et(-1876032825));
                    }
                }
                else
                {
                    // Mode 0 only logs; with OutputMode 0, SendNotification sends nothing.
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876032793)), EventLogEntryType.Information);
                    WriteLog(ResourceLookup.et(-1876032793));
                }
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876032895)), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876032895));
                OutputMode = 0;
                EmailEnabled = false;
                return false;
            }
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876033086)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876033086));
            OutputMode = 0;
            EmailEnabled = false;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Parses with DateTime.TryParse in the current culture. A missing or unparsable start date
    /// logs, resets scheduleType to 0 and returns false.
    /// </summary>
    private bool ReadStartDate()
    {
        StringBuilder retVal = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876023025), ResourceLookup.et(-1876033188), string.Empty, retVal, 256, strSettingFilePath);

        DateTime dtValue;
        if (DateTime.TryParse(retVal.ToString(), out dtValue))
        {
            dtStartDate = dtValue;
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876033203) + dtValue.ToShortDateString()), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876033203) + dtValue.ToShortDateString());
            return true;
        }
        log_To_EventViewer(string.Format(ResourceLookup.et(-1876033169)), EventLogEntryType.Error);
        WriteLog(ResourceLookup.et(-1876033169));
        scheduleType = 0;
        return false;
    }

    /// <summary>
    /// Same as ReadStartDate, for the start time. A time-only text such as 08:30 parses to today's
    /// date at that time, and only the time part is logged.
    /// </summary>
    private bool ReadStartTime()
    {
        StringBuilder retVal = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876023025), ResourceLookup.et(-1876033313), string.Empty, retVal, 256, strSettingFilePath);

        DateTime dtValue;
        if (DateTime.TryParse(retVal.ToString(), out dtValue))
        {
            dtStartTime = dtValue;
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876033332) + dtValue.ToShortTimeString()), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876033332) + dtValue.ToShortTimeString());
            return true;
        }
        log_To_EventViewer(string.Format(ResourceLookup.et(-1876033298)), EventLogEntryType.Error);
        WriteLog(ResourceLookup.et(-1876033298));
        scheduleType = 0;
        return false;
    }

    /// <summary>
    /// Optional: a value of 7 characters or fewer, a missing key included, returns true and leaves
    /// dtEndDate unchanged, at MaxValue on the first load. Longer text must parse, or the read
    /// fails.
    /// </summary>
    private bool ReadEndDate()
    {
        StringBuilder retVal = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876023025), ResourceLookup.et(-1876033442), string.Empty, retVal, 256, strSettingFilePath);

        if (retVal.Length > 7)
        {
            DateTime dtValue;
            if (DateTime.TryParse(retVal.ToString(), out dtValue))
            {
                dtEndDate = dtValue;
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876033458) + dtValue.ToShortDateString()), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876033458) + dtValue.ToShortDateString());
                return true;
            }
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876033429)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876033429));
            scheduleType = 0;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Optional in the same way, with a threshold of 4 characters: 08:30 (5 characters) is parsed,
    /// while 8:30 (4 characters) is ignored and leaves dtEndTime unchanged.
    /// </summary>
    private bool ReadEndTime()
    {
        StringBuilder retVal = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876023025), ResourceLookup.et(-1876031526), string.Empty, retVal, 256, strSettingFilePath);

        if (retVal.Length > 4)
        {
            DateTime dtValue;
            if (DateTime.TryParse(retVal.ToString(), out dtValue))
            {
                dtEndTime = dtValue;
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876031542) + dtValue.ToShortTimeString()), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876031542) + dtValue.ToShortTimeString());
                return true;
            }
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876031497)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876031497));
            scheduleType = 0;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Needs exactly 7 characters, each one of the two mask characters; each set position adds one
    /// name to the logged list. A mask equal to the default passed to the API is refused just like
    /// a malformed one, and both reset scheduleType to 0.
    /// </summary>
    private bool ReadDaysMask()
    {
        StringBuilder retVal = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876023025), ResourceLookup.et(-1876031578), ResourceLookup.et(-1876018522), retVal, 256, strSettingFilePath);

        if (retVal.Length != 7)
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876031663)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876031663));
            scheduleType = 0;
            return false;
        }

        for (int i = 0; i < retVal.Length; i++)
        {
            // Each character is compared, as a one-character string, with the two accepted mask
            // characters.
            if (retVal[i].ToString() != ResourceLookup.et(-1876019175) && retVal[i].ToString() != ResourceLookup.et(-1876017187))
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876031663)), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876031663));
                scheduleType = 0;
                return false;
            }
        }

        // Assigned before the default check, so a refused default mask is still stored in the
        // field.
        strDaysMask = retVal.ToString();
        if (strDaysMask != ResourceLookup.et(-1876018522))
        {
            string strDays = string.Empty;
            if (strDaysMask[0].ToString() == ResourceLookup.et(-1876017187))
            {
                strDays += ResourceLookup.et(-1876031741);
            }
            if (strDaysMask[1].ToString() == ResourceLookup.et(-1876017187))
            {
                strDays += ResourceLookup.et(-1876031694);
            }
            if (strDaysMask[2].ToString() == ResourceLookup.et(-1876017187))
            {
                strDays += ResourceLookup.et(-1876031699);
            }
            if (strDaysMask[3].ToString() == ResourceLookup.et(-1876017187))
            {
                strDays += ResourceLookup.et(-1876031779);
            }
            if (strDaysMask[4].ToString() == ResourceLookup.et(-1876017187))
            {
                strDays += ResourceLookup.et(-1876031805);
            }
            if (strDaysMask[5].ToString() == ResourceLookup.et(-1876017187))
            {
                strDays += ResourceLookup.et(-1876031760);
            }
            if (strDaysMask[6].ToString() == ResourceLookup.et(-1876017187))
            {
                strDays += ResourceLookup.et(-1876031773);
            }
            // Remove drops the last two characters of the joined names before logging.
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876031856) + strDays.Remove(strDays.Length - 2)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876031856) + strDays.Remove(strDays.Length - 2));
        }
        else
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876031663)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876031663));
            scheduleType = 0;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns 0 (bIsWeekBased false) or 1 (bIsWeekBased true). Any other number, or unparsable
    /// text, logs, resets scheduleType and returns 3, which the caller treats as failure.
    /// </summary>
    private short ReadScheduleBasis()
    {
        StringBuilder retVal = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876023025), ResourceLookup.et(-1876031810), string.Empty, retVal, 256, strSettingFilePath);

        short iBasis;
        if (short.TryParse(retVal.ToString(), out iBasis))
        {
            if (iBasis == 0)
            {
                bIsWeekBased = false;
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876031836)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876031836));
            }
            else if (iBasis == 1)
            {
                bIsWeekBased = true;
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876031885)), EventLogEntryType.Information);
                WriteLog(ResourceLookup.et(-1876031885));
            }
            else
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876031985)), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876031985));
                scheduleType = 0;
                return 3;
            }
            return iBasis;
        }
        log_To_EventViewer(string.Format(ResourceLookup.et(-1876031985)), EventLogEntryType.Error);
        WriteLog(ResourceLookup.et(-1876031985));
        scheduleType = 0;
        return 3;
    }

    /// <summary>
    /// Needs exactly 32 characters, each one of the two mask characters. Index i stands for day
    /// i+1, so index 0 is day 1 and index 30 is day 31, while index 31 adds its own text instead of
    /// a number. With indexes 0 and 14 set, the log lists 1 and 15.
    /// </summary>
    private bool ReadDayOfMonthMask()
    {
        StringBuilder retVal = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876023025), ResourceLookup.et(-1876032012), ResourceLookup.et(-1876032103), retVal, 256, strSettingFilePath);

        if (retVal.Length != 32)
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876032080)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876032080));
            scheduleType = 0;
            return false;
        }

        string strDays = string.Empty;
        for (int i = 0; i < retVal.Length; i++)
        {
            if (retVal[i].ToString() != ResourceLookup.et(-1876019175) && retVal[i].ToString() != ResourceLookup.et(-1876017187))
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876032080)), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876032080));
                scheduleType = 0;
                return false;
            }
            if (retVal[i].ToString() == ResourceLookup.et(-1876017187))
            {
                if (i == 31)
                {
                    strDays += ResourceLookup.et(-1876032156);
                }
                else
                {
                    strDays = strDays + (i + 1).ToString() + ResourceLookup.et(-1876017379);
                }
            }
        }

        // Stored before the empty check, so a refused mask with nothing set is still the field's
        // value.
        strDayOfMonthMask = retVal.ToString();
        // A mask with no position set leaves no day to run on and is refused, like an empty days
        // mask; strDays is then never empty below.
        if (strDays.Length == 0)
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876032080)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876032080));
            scheduleType = 0;
            return false;
        }
        log_To_EventViewer(string.Format(ResourceLookup.et(-1876032235) + strDays.Remove(strDays.Length - 2)), EventLogEntryType.Information);
        WriteLog(ResourceLookup.et(-1876032235) + strDays.Remove(strDays.Length - 2));
        return true;
    }

    /// <summary>
    /// Same checks as ReadDaysMask, with 5 positions. A mask equal to the default passed to the API
    /// is refused.
    /// </summary>
    private bool ReadWeekMask()
    {
        StringBuilder retVal = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876023025), ResourceLookup.et(-1876032203), ResourceLookup.et(-1876018576), retVal, 256, strSettingFilePath);

        if (retVal.Length != 5)
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876032289)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876032289));
            scheduleType = 0;
            return false;
        }

        for (int i = 0; i < retVal.Length; i++)
        {
            if (retVal[i].ToString() != ResourceLookup.et(-1876019175) && retVal[i].ToString() != ResourceLookup.et(-1876017187))
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876032289)), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876032289));
                scheduleType = 0;
                return false;
            }
        }

        strWeekMask = retVal.ToString();
        if (strWeekMask != ResourceLookup.et(-1876018576))
        {
            string strWeeks = string.Empty;
            if (strWeekMask[0].ToString() == ResourceLookup.et(-1876017187))
            {
                strWeeks += ResourceLookup.et(-1876032384);
            }
            if (strWeekMask[1].ToString() == ResourceLookup.et(-1876017187))
            {
                strWeeks += ResourceLookup.et(-1876032334);
            }
            if (strWeekMask[2].ToString() == ResourceLookup.et(-1876017187))
            {
                strWeeks += ResourceLookup.et(-1876032339);
            }
            if (strWeekMask[3].ToString() == ResourceLookup.et(-1876017187))
            {
                strWeeks += ResourceLookup.et(-1876032417);
            }
            if (strWeekMask[4].ToString() == ResourceLookup.et(-1876017187))
            {
                strWeeks += ResourceLookup.et(-1876032434);
            }
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876032388) + strWeeks.Remove(strWeeks.Length - 2)), EventLogEntryType.Information);
            WriteLog(ResourceLookup.et(-1876032388) + strWeeks.Remove(strWeeks.Length - 2));
            return true;
        }
        log_To_EventViewer(string.Format(ResourceLookup.et(-1876032289)), EventLogEntryType.Error);
        WriteLog(ResourceLookup.et(-1876032289));
        scheduleType = 0;
        return false;
    }

    /// <summary>
    /// Reads one key from the feature section: 1 means on and 0 means off. Any other number,
    /// non-numeric text or a missing key is logged as an error and treated as off.
    /// </summary>
    private bool ReadFeatureFlag(string strKey)
    {
        StringBuilder retVal = new StringBuilder(256);
        GetPrivateProfileString(ResourceLookup.et(-1876032483), strKey, string.Empty, retVal, 256, strSettingFilePath);

        short iFlag;
        if (short.TryParse(retVal.ToString(), out iFlag))
        {
            if (iFlag == 0)
            {
                return false;
            }
            if (iFlag == 1)
            {
                return true;
            }
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876032509) + strKey + ResourceLookup.et(-1876032476)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876032509) + strKey + ResourceLookup.et(-1876032476));
            return false;
        }
        log_To_EventViewer(string.Format(ResourceLookup.et(-1876032509) + strKey + ResourceLookup.et(-1876032476)), EventLogEntryType.Error);
        WriteLog(ResourceLookup.et(-1876032509) + strKey + ResourceLookup.et(-1876032476));
        return false;
    }

    /// <summary>
    /// Creates the folder when missing and returns whether it now exists; CreateDirectory also
    /// builds every missing parent. A creation error is logged and gives false. When the path is
    /// the success path, strSuccessPath is replaced by the created folder's full path.
    /// </summary>
    internal bool EnsureDirectoryExists(string strPath)
    {
        DirectoryInfo directoryInfo;
        bool bCreated;
        if (!Directory.Exists(strPath))
        {
            try
            {
                directoryInfo = Directory.CreateDirectory(strPath);
                if (strPath == strSuccessPath)
                {
                    strSuccessPath = directoryInfo.FullName;
                }
                bCreated = true;
            }
            catch (Exception ex)
            {
                WriteLog(ResourceLookup.et(-1876001806) + strPath + ResourceLookup.et(-1876018866) + ex.Message);
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876001806) + strPath + ResourceLookup.et(-1876018866) + ex.Message), EventLogEntryType.Error);
                bCreated = false;
            }
        }
        else
        {
            return true;
        }
        return bCreated;
    }

    /// <summary>
    /// Reads the primary printer's output directory from its DEVMODE, applies the same token
    /// replacement and expansion as the configured paths, and releases the handle.
    /// </summary>
    public string GetProfilePath()
    {
        WriteLog(ResourceLookup.et(-1876001820) + strPrimaryPrinter);
        IntPtr hPrinter = LoadBlackIceDEVMODE(strPrimaryPrinter);
        string defoutfile = Environment.ExpandEnvironmentVariables(getOutPutPath(hPrinter).Replace(ResourceLookup.et(-1876017499), ResourceLookup.et(-1876017582)).Replace(ResourceLookup.et(-1876017590), ResourceLookup.et(-1876017582)));
        WriteLog(ResourceLookup.et(-1876001865) + defoutfile);
        ReleaseBlackIceDEVMODE(hPrinter);
        return defoutfile;
    }

    /// <summary>
    /// Counts the primary printer's profiles and compares each name with Equals, which is ordinal
    /// and case-sensitive. Each name is read into a fresh 2048-character buffer whose size is
    /// passed by reference. The DEVMODE handle is released on both the found and the not-found
    /// path.
    /// </summary>
    private bool HasProfile(string strProfileName)
    {
        IntPtr hPrinters = LoadBlackIceDEVMODE(strPrimaryPrinter);
        int profileCount = 0;
        GetNumberOfProfiles(strPrimaryPrinter, ref profileCount);

        for (UInt32 index = 0; index < profileCount; index++)
        {
            StringBuilder ProfileList = new StringBuilder(2048);
            UInt32 PrinterSize = 2048;
            GetProfileName(strPrimaryPrinter, index, ProfileList, ref PrinterSize);


            if (ProfileList.ToString().Equals(strProfileName))
            {
                ReleaseBlackIceDEVMODE(hPrinters);
                return true;
            }

        }
        ReleaseBlackIceDEVMODE(hPrinters);
        return false;
    }

    /// <summary>
    /// Makes two passes over the folder's ACL, explicit and inherited rules, keyed by SID. First,
    /// some Allow rule must contain every bit of 278, FileSystemRights.Write, and no Deny rule may
    /// contain all of them. Then the same test runs for 131209, FileSystemRights.Read. Rules for
    /// any SID count, so the test reads the ACL rather than the running account's effective rights.
    /// Any exception, or a null ACL or rule set, gives false.
    /// </summary>
    private bool checkAccessRights(string path)
    {
        bool flag1 = false;
        bool flag2 = false;
        try
        {
            DirectorySecurity accessControl = Directory.GetAccessControl(path);
            if (accessControl == null)
                return false;
            AuthorizationRuleCollection rules = accessControl.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (rules == null)
                return false;
            foreach (FileSystemAccessRule accessRule in rules)
            {
                // A rule granting only part of Write, such as WriteData alone, does not count,
                // because all four Write bits must be present.
                if ((278 & (int)accessRule.FileSystemRights) == 278)
                {
                    if (accessRule.AccessControlType == AccessControlType.Allow)
                        flag1 = true;
                    else if (accessRule.AccessControlType == AccessControlType.Deny)
                        flag2 = true;
                }
            }
            if (!flag1 || flag2)
            {
                WriteLog(ResourceLookup.et(-1876001924) + path + ResourceLookup.et(-1876002017));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876001924) + path + ResourceLookup.et(-1876002017)), EventLogEntryType.Error);
                return false;
            }

            // The flags are reset and the ACL is read again for the Read pass.
            flag1 = false;
            flag2 = false;

            DirectorySecurity accesscontrol = Directory.GetAccessControl(path);
            if (accesscontrol == null)
            {

                return false;
            }
            AuthorizationRuleCollection rls = accesscontrol.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (rls == null)
            {

                return false;
            }
            foreach (FileSystemAccessRule accessRule in rls)
            {
                if ((131209 & (int)accessRule.FileSystemRights) == 131209)
                {
                    if (accessRule.AccessControlType == AccessControlType.Allow)

                        flag1 = true;

                    else if (accessRule.AccessControlType == AccessControlType.Deny)

                        flag2 = true;

                }
            }
            if (!flag1 || flag2)
            {
                WriteLog(ResourceLookup.et(-1876001924) + path + ResourceLookup.et(-1876002017));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876001924) + path + ResourceLookup.et(-1876002017)), EventLogEntryType.Error);
                return false;
            }

            return true;
        }
        catch
        {
            WriteLog(ResourceLookup.et(-1876001924) + path + ResourceLookup.et(-1876002017));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876001924) + path + ResourceLookup.et(-1876002017)), EventLogEntryType.Error);
            return false;
        }
    }

    /// <summary>
    /// Polls a named service every 2 seconds until it reports Running. The first check runs without
    /// sleeping, and a message is logged once, on the first retry. There is no timeout, and the
    /// method returns false in every case.
    /// </summary>
    private bool Begin_License_Protection()
    {
        ServiceController sc = new ServiceController(ResourceLookup.et(-1876002108));

        bool isPrintFlag = true;

        bool f_log_msg = true;
        do
        {
            if (isPrintFlag)
                isPrintFlag = false;
            else
            {
                if (f_log_msg)
                {
                    f_log_msg = false;
                    WriteLog(ResourceLookup.et(-1876002058));
                }

                Thread.Sleep(2000);
                // Refresh is needed because ServiceController caches Status after its first read.
                sc.Refresh();
            }
        }
        while (sc.Status != System.ServiceProcess.ServiceControllerStatus.Running);


        return false;
    }

    /// <summary>
    /// Initializes and then releases the auto-print library as a startup check, then chooses the
    /// licence mode. Without the licence registry value, trial mode caps printers at 3 and needs a
    /// valid trial record. With it, the licensing library sets PrinterCountLimit. Any exception in
    /// the licence part gives false without logging.
    /// </summary>
    private bool readPrinterSettings()
    {

        try
        {
            if (!BIAPInitialize())
            {
                string strErrorMessage = GetErrorString(BIAPGetLastError());
                WriteLog(ResourceLookup.et(-1876002125) + BIAPGetLastError() + ResourceLookup.et(-1876018866) + strErrorMessage);
                return false;
            }

            WriteLog(ResourceLookup.et(-1876002231));
            BIAPUnInitialize();

        }
        catch
        {
            WriteLog(ResourceLookup.et(-1876020424) + ServiceName + ResourceLookup.et(-1876002279));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876020424) + ServiceName + ResourceLookup.et(-1876002279)), EventLogEntryType.Error);

            return false;
        }
        try
        {

            if (!HasLicenseRegistryValue())
            {
                UseSystemPrinterLimit = true;
                PrinterCountLimit = 3;
                if (!ReadTrialRegistry())
                {
                    return false;
                }
            }
            else
            {
                UseSystemPrinterLimit = false;
                if (!CheckLicenseKey())
                {
                    return false;
                }
            }

        }
        catch
        {
            return false;

        }

        return true;

    }

    private bool isFileAccessable(string strPath)
    {
        while (true)
        {
            try
            {
                // A missing file returns false at once. An open error is retried every 100 ms in
                // this loop until the file opens or disappears.
                if (File.Exists(strPath))
                {
                    using (File.OpenRead(strPath))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Counts the subkeys of an HKLM key reached through four nested OpenSubKey calls. A missing
    /// key along the chain returns null, and the next call then throws NullReferenceException.
    /// </summary>
    private int GetInstalledPrinterCount()
    {
        RegistryKey regKey = Registry.LocalMachine;
        string[] subKeyNames = regKey.OpenSubKey(ResourceLookup.et(-1876002404)).OpenSubKey(ResourceLookup.et(-1876002417)).OpenSubKey(ResourceLookup.et(-1876002371)).OpenSubKey(ResourceLookup.et(-1876002386)).GetSubKeyNames();
        return subKeyNames.Length;
    }

    /// <summary>
    /// Returns true when the printer already exists or the native add returns 0; the primary
    /// printer's name is passed as the first argument. Errors and exceptions are logged and give
    /// false.
    /// </summary>
    private bool AddPrinter(string strPrinter)
    {
        try
        {
            if (!dIsInstalledPrinter(strPrinter))
            {
                int iResult = dAddParallelPrinter2(strPrimaryPrinter, strPrinter);
                if (iResult == 0)
                {
                    WriteLog(ResourceLookup.et(-1876002479) + strPrinter + ResourceLookup.et(-1876002483));
                    log_To_EventViewer(string.Format(ResourceLookup.et(-1876002479) + strPrinter + ResourceLookup.et(-1876002483)), EventLogEntryType.Information);
                    return true;
                }
                WriteLog(ResourceLookup.et(-1876002532) + strPrinter + ResourceLookup.et(-1876002502) + iResult.ToString());
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876002532) + strPrinter + ResourceLookup.et(-1876002595) + iResult.ToString()), EventLogEntryType.Error);
                return false;
            }
            WriteLog(ResourceLookup.et(-1876002479) + strPrinter + ResourceLookup.et(-1876002572));
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876002479) + strPrinter + ResourceLookup.et(-1876002572)), EventLogEntryType.Information);
            return true;
        }
        catch (Exception ex)
        {
            WriteLog(ResourceLookup.et(-1876002532) + strPrinter + ResourceLookup.et(-1876002675) + ex.ToString());
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876002532) + strPrinter + ResourceLookup.et(-1876002595) + ex.ToString()), EventLogEntryType.Error);
            return false;
        }
    }

    /// <summary>
    /// Deletes one extra printer by name. A non-zero result or an exception is only logged, so
    /// OnStop goes on with the next name.
    /// </summary>
    private void DeletePrinter(string strPrinter)
    {
        try
        {
            int iResult = dDeleteParallelPrinter(strPrinter);
            if (iResult == 0)
            {
                WriteLog(ResourceLookup.et(-1876002652) + strPrinter + ResourceLookup.et(-1876002747));
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876002652) + strPrinter + ResourceLookup.et(-1876002747)), EventLogEntryType.Information);
            }
            else
            {
                WriteLog(ResourceLookup.et(-1876002717) + strPrinter + ResourceLookup.et(-1876002804) + iResult.ToString());
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876002532) + strPrinter + ResourceLookup.et(-1876002595) + iResult.ToString()), EventLogEntryType.Error);
            }
        }
        catch (Exception ex)
        {
            WriteLog(ResourceLookup.et(-1876002717) + strPrinter + ResourceLookup.et(-1876002675) + ex.ToString());
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876002532) + strPrinter + ResourceLookup.et(-1876002595) + ex.ToString()), EventLogEntryType.Error);
        }
    }

    /// <summary>
    /// Initializes licensing for ProductCode and PrinterName, then reads the running licence from
    /// HKEY_LOCAL_MACHINE; a non-zero code from either call is logged and fails.
    /// </summary>
    public bool CheckLicenseKey()
    {
        int iret = eLic_Initialize(ProductCode, PrinterName, ResourceLookup.et(-1876002778), ResourceLookup.et(-1876000810));
        if (iret != 0)
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876000774) + iret), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876000774) + iret);
            return false;
        }

        uint licenseState = 0;
        uint licenseType = 0;
        uint error = eLic_GetRunningInf(HKEY_LOCAL_MACHINE, ref licenseType, ref licenseState);

        if (error != 0)
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876000875) + error), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876000875) + error);
            return false;
        }

        // The returned state becomes the cap used when UseSystemPrinterLimit is false.
        // Convert.ToInt32 throws OverflowException for a state above Int32.MaxValue, and
        // readPrinterSettings turns that into a failed load.
        PrinterCountLimit = Convert.ToInt32(licenseState);
        return true;
    }

    /// <summary>
    /// Reads the trial licence string from a registry value named by ProductCode plus a suffix; a
    /// missing key or value gives false. The licensing library supplies the issue date and demo
    /// period, and DaysRemaining is the period minus whole days since issue. A negative
    /// DaysRemaining still returns true.
    /// </summary>
    public bool ReadTrialRegistry()
    {
        string strKeyPath = ResourceLookup.et(-1876000911);
        try
        {
            string strValueName = ProductCode.ToString() + ResourceLookup.et(-1876001068);
            if (Registry.GetValue(strKeyPath, strValueName, null) == null)
            {
                return false;
            }
            string strLicense = Registry.GetValue(strKeyPath, strValueName, null).ToString();

            uint wYear = 0;
            uint wMonth = 0;
            uint wDay = 0;
            uint dwPeriod = 0;

            int iret = eLic_Initialize(ProductCode, PrinterName, ResourceLookup.et(-1876002778), ResourceLookup.et(-1876000810));
            if (iret != 0)
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876000774) + iret), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876000774) + iret);
                return false;
            }

            uint error = eLic_GetDemoDateFromLN(strLicense, ref wYear, ref wMonth, ref wDay);
            if (error == 0)
            {
                // A date the library reports that is not a valid calendar date makes the DateTime
                // constructor throw, and the catch turns that into false. Example: a 30-day period
                // issued 10 days and some hours ago gives 30 - 10 = 20.
                DateTime dtIssueDate = new DateTime(Convert.ToInt32(wYear), Convert.ToInt32(wMonth), Convert.ToInt32(wDay));
                DaysRemaining = (DateTime.Now - dtIssueDate).Days;

                error = eLic_GetDemoPeriodFromLN(strLicense, ref dwPeriod);
                if (error == 0)
                {
                    DaysRemaining = Convert.ToInt32(dwPeriod) - DaysRemaining;
                    return true;
                }
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876001086) + iret), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876001086) + iret);
                return false;
            }
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876001051) + iret), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876001051) + iret);
            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// True when a value named by ProductCode and a different suffix exists under the same key as
    /// the trial record; any exception gives false.
    /// </summary>
    public bool HasLicenseRegistryValue()
    {
        bool bExists = false;
        string strKeyPath = ResourceLookup.et(-1876000911);
        try
        {
            string strValueName = ProductCode.ToString() + ResourceLookup.et(-1876001090);
            if (Registry.GetValue(strKeyPath, strValueName, null) == null)
            {
                bExists = false;
            }
            else
            {
                bExists = true;
            }
        }
        catch
        {
            bExists = false;
        }
        return bExists;
    }

    /// <summary>
    /// The four static setters each write one string value under an HKLM key built from a prefix
    /// and PrinterName, opened writable. A missing key, or any exception such as access denied, is
    /// silently ignored.
    /// </summary>
    private static void set_ProcessingCounter(string strStatuscodeValue)
    {
        try
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(ResourceLookup.et(-1876001100) + PrinterName, true);
            if (rk != null)
            {
                rk.SetValue(ResourceLookup.et(-1876001157), strStatuscodeValue, RegistryValueKind.String);
                rk.Close();
            }
        }
        catch
        {
        }
    }

    private static void setFailedCounter(string strStatuscodeValue)
    {
        try
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(ResourceLookup.et(-1876001100) + PrinterName, true);
            if (rk != null)
            {
                rk.SetValue(ResourceLookup.et(-1876001161), strStatuscodeValue, RegistryValueKind.String);
                rk.Close();
            }
        }
        catch
        {
        }
    }

    private static void setUpdatedCounter(string strStatuscodeValue)
    {
        try
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(ResourceLookup.et(-1876001100) + PrinterName, true);
            if (rk != null)
            {
                rk.SetValue(ResourceLookup.et(-1876001177), strStatuscodeValue, RegistryValueKind.String);
                rk.Close();
            }
        }
        catch
        {
        }
    }

    private static void setStatus(string strStatuscodeValue)
    {
        try
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(ResourceLookup.et(-1876001100) + PrinterName, true);
            if (rk != null)
            {
                rk.SetValue(ResourceLookup.et(-1876001264), strStatuscodeValue, RegistryValueKind.String);
                rk.Close();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reads one value from an HKLM key under ConfigRegistryPath. It returns an empty string when
    /// the key or value is missing, or when reading throws.
    /// </summary>
    private string GetProfileDirectory()
    {
        string strDirectory = string.Empty;
        try
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(ResourceLookup.et(-1876001100) + ConfigRegistryPath, false);
            if (rk != null)
            {
                object value = rk.GetValue(ResourceLookup.et(-1876001279));
                if (value != null)
                {
                    strDirectory = value.ToString();
                }
                rk.Close();
            }
        }
        catch
        {
        }
        return strDirectory;
    }

    /// <summary>
    /// Reports new + batch - processed both as a status and in the registry counter. Mid-batch,
    /// with 1 new file, 5 files in the batch and 2 dispatched, it reports 1 + 5 - 2 = 4.
    /// </summary>
    private void UpdatePendingCount()
    {
        int iNewCount = NewPendingFiles.Count;
        int iBatchCount = BatchPending.Count;
        int iProcessedCount = ProcessedFiles.Count;
        int count = iNewCount + iBatchCount - iProcessedCount;
        ReportStatus(ResourceLookup.et(-1876017211) + count.ToString());
        set_ProcessingCounter(count.ToString());
    }

    /// <summary>
    /// Sends when error-only mode is off, or when it is on and bIsError is true; error-only mode
    /// with bIsError false sends nothing. Mode 2 uses SMTP with the configured server, credentials
    /// and a 20-second timeout; mode 1 uses MapiSession; mode 0 sends nothing; both mail modes also
    /// need EmailEnabled. Send failures, including the FormatException MailAddress throws for a bad
    /// address, are logged.
    /// </summary>
    public void SendNotification(string strMessage, bool bIsError)
    {
        if (ErrorOnlyNotifications == bIsError || !ErrorOnlyNotifications)
        {
            if (OutputMode == 1 || OutputMode == 2)
            {
                if (OutputMode == 2)
                {
                    if (EmailEnabled)
                    {
                        try
                        {
                            MailMessage mailMessage = new MailMessage();
                            SmtpClient smtpClient = new SmtpClient();
                            smtpClient.Host = SmtpHost;
                            smtpClient.Port = SmtpPort;
                            smtpClient.EnableSsl = SmtpUseSsl;
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.Credentials = new NetworkCredential(SmtpUserName, SmtpPassword);
                            smtpClient.Timeout = 20000;
                            mailMessage.From = new MailAddress(FromAddress, FromDisplayName);
                            mailMessage.To.Add(new MailAddress(ToAddress));
                            if (CcAddress.Length > 0)
                            {
                                mailMessage.CC.Add(new MailAddress(CcAddress));
                            }
                            if (BccAddress.Length > 0)
                            {
                                mailMessage.Bcc.Add(new MailAddress(BccAddress));
                            }
                            mailMessage.Subject = MailSubject;
                            mailMessage.Body = strMessage;
                            smtpClient.Send(mailMessage);
                            WriteLog(ResourceLookup.et(-1876001231) + ToAddress);
                        }
                        catch (Exception ex)
                        {
                            WriteLog(ResourceLookup.et(-1876001286) + ex.Message);
                            log_To_EventViewer(string.Format(ResourceLookup.et(-1876001286) + ex.Message), EventLogEntryType.Error);
                        }
                    }
                }
                else if (EmailEnabled)
                {
                    try
                    {
                        MapiSession mapiSender = new MapiSession();
                        mapiSender.AddTo(ToAddress);
                        if (CcAddress.Length > 0)
                        {
                            mapiSender.AddCc(CcAddress);
                        }
                        if (BccAddress.Length > 0)
                        {
                            mapiSender.AddBcc(BccAddress);
                        }
                        mapiSender.SendMailSilently(MailSubject, strMessage);
                        WriteLog(ResourceLookup.et(-1876001399) + ToAddress);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ResourceLookup.et(-1876001454) + ex.Message);
                        log_To_EventViewer(string.Format(ResourceLookup.et(-1876001454) + ex.Message), EventLogEntryType.Error);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refuses three DEVMODE settings on PrinterName: upload enabled without its silent mode,
    /// sending in email without silent sending, and keeping existing files when ThreadCount is
    /// above 1. The handle is released on every return path.
    /// </summary>
    private bool ValidatePrinterSettings()
    {
        IntPtr hPrinter = LoadBlackIceDEVMODE(PrinterName);

        bool bSharePointUploadEnabled = IsSharePointUploadEnabled(hPrinter);
        if (bSharePointUploadEnabled)
        {
            bool bSharePointSilentEnabled = IsSharePointSilentEnabled(hPrinter);
            if (!bSharePointSilentEnabled)
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876001439)), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876001439));
                ReleaseBlackIceDEVMODE(hPrinter);
                return false;
            }
        }

        // Starts true, so if the query does not write it, the silent-send check still runs.
        Boolean IsSendInEmailEnabled1 = true;
        IsSendInEmailEnabled(hPrinter, ref IsSendInEmailEnabled1);

        if (IsSendInEmailEnabled1)
        {
            bool bEmailSilentEnabled = IsEmailSilentSendingEnabled(hPrinter);
            if (!bEmailSilentEnabled)
            {
                log_To_EventViewer(string.Format(ResourceLookup.et(-1876001619)), EventLogEntryType.Error);
                WriteLog(ResourceLookup.et(-1876001619));
                ReleaseBlackIceDEVMODE(hPrinter);
                return false;
            }
        }

        bool bKeepExistingFiles = IsKeepExistingFilesEnabled(hPrinter);
        if (bKeepExistingFiles && ThreadCount > 1)
        {
            log_To_EventViewer(string.Format(ResourceLookup.et(-1876003853)), EventLogEntryType.Error);
            WriteLog(ResourceLookup.et(-1876003853));
            ReleaseBlackIceDEVMODE(hPrinter);
            return false;
        }

        ReleaseBlackIceDEVMODE(hPrinter);
        return true;
    }

    /// <summary>
    /// Disposes the component container only on an explicit dispose, then lets ServiceBase release
    /// its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
    }
}

/*
 * Detects whether another process of this application is already running by creating a named mutex
 * with initial ownership and recording whether it was newly created. Only the instance that
 * created the mutex releases it, either on Dispose or from the finalizer, after which
 * IsFirstInstance returns false. A later instance can call ActivateOtherInstance to bring the
 * first one's main window to the foreground.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

public sealed class SingleInstance : IDisposable
{
    public SingleInstance()
    {
        String appName = Assembly.GetExecutingAssembly().GetName().Name;
        _instanceMutex = new Mutex(true, appName, out _createdNew);
    }

    public SingleInstance(String appName)
    {
        // The suffix is appended to the assembly name, so instances passing different suffixes get
        // separate mutexes.
        _instanceMutex =
          new Mutex(true, Assembly.GetExecutingAssembly().GetName().Name + appName, out _createdNew);
    }

    ~SingleInstance()
    {
        this.ReleaseMutex();
    }


    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);


    #region Members

    private Mutex _instanceMutex;
    private bool _createdNew;

    #endregion

    #region Public Methods

    /// <summary>
    /// If we've obtained mutex then it's a new instance
    /// </summary>
    public bool IsFirstInstance()
    {
        return _createdNew;
    }

    /// <summary>
    /// Find any currently running instances and bring it to the foreground. 
    /// </summary>
    public void ActivateOtherInstance()
    {
        Process currentProcess = Process.GetCurrentProcess();
        String appName = Assembly.GetExecutingAssembly().GetName().Name;

        // Processes are matched by the assembly name; the current process is skipped, and only the
        // first other match is activated.
        foreach (Process process in Process.GetProcessesByName(appName))
        {
            if (currentProcess.Id != process.Id)
            {
                IntPtr handle = process.MainWindowHandle;

                // A minimized window first gets a ShowWindowAsync call before SetForegroundWindow
                // brings it forward.
                if (IsIconic(handle))
                    ShowWindowAsync(handle, 9);

                SetForegroundWindow(handle);
                break;
            }
        }
    }

    #endregion

    #region Implementation - private methods

    /// <summary>
    /// Release the mutex allowing another instance of the app
    /// </summary>
    private void ReleaseMutex()
    {
        // Clearing the flag means repeated calls from Dispose and the finalizer release the mutex
        // only once.
        if (_createdNew)
        {
            _instanceMutex.ReleaseMutex();
            _createdNew = false;
        }
    }

    #endregion

    #region IDisposable Implementation

    public void Dispose()
    {
        ReleaseMutex();
        // Once the mutex has been released here, the finalizer is not run.
        GC.SuppressFinalize(this);
    }

    #endregion
}

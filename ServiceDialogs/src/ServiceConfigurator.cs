using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;

/// <summary>
/// Wraps the Service Control Manager calls needed to change a service's start type, which
/// ServiceController cannot do itself.
/// </summary>
internal sealed class ServiceConfigurator
{
    #region Structures, Enums

    [Flags]
    public enum ServiceAccessRights
    {
        QueryConfig = 0x00000001,
        ChangeConfig = 0x00000002,
        QueryStatus = 0x00000004,
        EnumerateDependents = 0x00000008,
        Start = 0x00000010,
        Stop = 0x00000020,
        PauseContinue = 0x00000040,
        Interrogate = 0x00000080,
        UserDefinedControl = 0x00000100, 
        All = 0x000001FF
    }

    [Flags]
    enum ServiceControllerAccessRights
    {
        ConnectToSCM = 0x00000001, /* get handle to send control codes */
        CreateServices = 0x00000002,
        EnumerateServices = 0x00000004,
        LockForUpdate = 0x00000008,
        QueryLockStatus = 0x00000010,
        ModifyBootConfig = 0x00000020,
        AllAccess = 0x000F003F
    }

    #endregion

    #region DllImports
    /// <summary>
    /// Passing 0xffffffff (SERVICE_NO_CHANGE) or null for a parameter leaves that setting of the
    /// service unchanged.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool ChangeServiceConfig(
       IntPtr hService,
       uint serviceType,
       uint startType,
       uint errorControl,
       string binaryPathName,
       string loadOrderGroup,
       IntPtr lpdwTagId,
       [In] char[] lpDependencies,
       string lpServiceStartName,
       string lpPassword,
       string lpDisplayName);

    [DllImport("advapi32.dll", EntryPoint = "OpenService", CharSet = CharSet.Auto, SetLastError = true)]
    static extern IntPtr OpenService(IntPtr hScManager, string lpServiceName, uint dwDesiredAccess);

    [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
    public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

    [DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle")]
    public static extern int CloseServiceHandle(IntPtr hSCObject);
    #endregion

    /// <summary>
    /// Change the start mode for a Windows Service
    /// </summary>
    /// <param name="serviceName">service to change</param>
    /// <param name="startMode">start mode to set</param>
    public static void SetServiceStartMode(string serviceName, ServiceStartMode startMode)
    {
       
        // Only the ServiceName of this controller is used, to pass to OpenService.
        ServiceController serviceController = new ServiceController(serviceName);
        // Open the Service Controller
        IntPtr scHandle = OpenSCManager(null, null, (uint)ServiceControllerAccessRights.AllAccess);
        // A zero handle means the call failed, most often because the process lacks administrator
        // rights for AllAccess.
        if (scHandle == IntPtr.Zero)
        {
            throw new ExternalException("Open Service Manager Error");
        }
        // Open the service
        IntPtr serviceHandle = OpenService(scHandle, serviceController.ServiceName, (uint)(ServiceAccessRights.QueryConfig | ServiceAccessRights.ChangeConfig));
        // The manager handle opened above is closed before the error is thrown.
        if (serviceHandle == IntPtr.Zero)
        {
            CloseServiceHandle(scHandle);
            throw new ExternalException("Open Service Error");
        }
        // Change Start Mode
        bool configChanged = ChangeServiceConfig(
            serviceHandle,                  // handle to service
            0xffffffff,
            (uint)startMode,                // Service start type
            0xffffffff,                     // Service error control
            null,                           // Path to service's binary
            null,                           // No load ordering group
            IntPtr.Zero,                    // No tag identifier
            null,                           // No dependencies
            null,                           // Account name
            null,                           // No password
            null                            // Display name
            );
        // The last Win32 error must be read straight after the failed call, before any other API
        // call can overwrite it.
        if (configChanged == false)
        {
            int nError = Marshal.GetLastWin32Error();
            Win32Exception win32Exception = new Win32Exception(nError);
            CloseServiceHandle(serviceHandle);
            CloseServiceHandle(scHandle);
            // This message carries the Win32 reason text, such as access denied or a service
            // marked for deletion.
            throw new ExternalException("Could not change service start type: "
                    + win32Exception.Message);
        }
        // On success too, close the service handle before the manager handle it came from.
        CloseServiceHandle(serviceHandle);
        CloseServiceHandle(scHandle);
    }
}

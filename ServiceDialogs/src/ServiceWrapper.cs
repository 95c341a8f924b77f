/*
 * Starts, stops and checks one Windows service whose name must be set through SetServiceName
 * before any other call. Each operation creates its own ServiceController for that name and
 * disposes it when done, so no controller state is shared between calls. Start and stop wait up to
 * 10 seconds for the target status and report failures in a message box instead of throwing, while
 * IsServiceRunning does not catch anything.
 */
using System;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms;

internal sealed class ServiceWrapper
{
    private volatile string serviceName;

    public ServiceWrapper()
    {
    }

    public string GetServiceName()
    {
        return serviceName;
    }

    public void SetServiceName(string name)
    {
        serviceName = name;
    }

    public void StopService()
    {
        using (ServiceController serviceController = new ServiceController(GetServiceName()))
        {
            try
            {
                // WaitForStatus throws when this timeout passes, and that exception lands in the
                // catch below.
                var serviceTimeOut = TimeSpan.FromMilliseconds(10000);
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, serviceTimeOut);
            }
            catch (Exception ex)
            {
                // The error is shown only when the service is neither Stopped nor StopPending, so
                // a stop still in progress after 10 seconds goes unreported.
                if (serviceController.Status != ServiceControllerStatus.Stopped && serviceController.Status != ServiceControllerStatus.StopPending)
                    MessageBox.Show(@"Could Not Stop service " + GetServiceName() + @": " + ex.Message,
                    GetServiceName() + @" Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    public void StartService()
    {

        using (ServiceController serviceController = new ServiceController(GetServiceName()))
        {
            try
            {
                var serviceTimeOut = TimeSpan.FromMilliseconds(10000);
                serviceController.Start();
                serviceController.WaitForStatus(ServiceControllerStatus.Running, serviceTimeOut);
            }
            catch (Exception ex)
            {
                // Any failure, including the 10-second timeout, is shown; unlike StopService,
                // there is no status check before reporting.
                MessageBox.Show(@"Could not start service " + GetServiceName() + @": " + ex.Message,
                GetServiceName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }


    public bool IsServiceRunning()
    {
        using (ServiceController serviceController = new ServiceController(GetServiceName()))
        {
            // StartPending counts as running as well.
            return (serviceController.Status == ServiceControllerStatus.StartPending || serviceController.Status == ServiceControllerStatus.Running);
        }
    }
}

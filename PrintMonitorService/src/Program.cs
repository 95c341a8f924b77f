using System.ServiceProcess;

internal static class Program
{
    /// <summary>
    /// The service process: the Service Control Manager (or mono-service) starts it and calls
    /// OnStart and OnStop.
    /// </summary>
    private static void Main()
    {
        ServiceBase.Run(new PrintMonitorService());
    }
}

using System;
using System.Printing;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Permissions;

namespace PrintXPS
{
    class Program
    {
        public const string VERSION_STR = "14.5.4.343";
        public const string COPYYEAR = "2016";

        private const Int32 ERROR_BAD_ARGUMENTS = 160;
        private const Int32 ERROR_UNHANDLED_EXCEPTION = 574;

        // These volatile wrappers make sure that every thread is reading/writing the same value
        // http://stackoverflow.com/a/12471516
        private static volatile bool isFinished;
        private static object isFinishedLock;

        private static bool getIsFinished()
        {
            lock (isFinishedLock)
            {
                log("is finished value: " + isFinished.ToString());
                return isFinished;
            }
        }
        private static void setIsFinished(bool value)
        {
            lock (isFinishedLock)
                isFinished = value;
        }

        private static void log(string msg)
        {
        }


        private static void CloseEventWaitThread(object eventname)
        {
            log("closethread start");
            log((string)eventname);
            log("closethread eventname " + (string)eventname);

            EventWaitHandle waiter;
            try
            {
                waiter = EventWaitHandle.OpenExisting((string)eventname, EventWaitHandleRights.Synchronize);
            }
            catch (Exception)
            {
                // An exception left on this thread would crash the process, so an event that
                // cannot be opened ends it with the error code here.
                log("cannot open event");
                Environment.Exit(ERROR_UNHANDLED_EXCEPTION);
                return;
            }
            log("event opened ");
            waiter.WaitOne();
            log("Received CloseHelperEvent");

            setIsFinished(true);
            // Main sees the flag within 50 ms, aborts this thread and returns 0. Only if it has
            // not done so within 3000 ms is the process ended here with code 1.
            Thread.Sleep(3000);
            log("Helper process did not close");
            Environment.Exit(1);
        }


        [STAThread]
        static Int32 Main(string[] args)
        {
            // Expects a queue name, an XPS file path and an event argument, in that order.
            if (args.Length < 3)
            {
                return ERROR_BAD_ARGUMENTS;
            }

            try
            {
                LocalPrintServer ps = new LocalPrintServer();
                PrintQueue q = new PrintQueue(ps, args[0]);

                log("log: " + args[0] + " " + args[1] + " " + args[2]);

                string filename = args[1];
                // Keeps everything from the last backslash on, so the job name still starts with
                // that backslash; a name with no backslash passes through unchanged.
                int i = filename.LastIndexOf("\\");
                if (i != -1)
                {
                    filename = filename.Substring(i);
                }

                // Drops the first two characters of the third argument and strips any double
                // quotes; what remains must name an existing system event or the waiter thread
                // ends the process with ERROR_UNHANDLED_EXCEPTION.
                string eventname = args[2].Substring(2).Replace("\"","");

                // The lock object must exist before the waiter thread starts, because that thread
                // locks it in setIsFinished.
                isFinished = false;
                isFinishedLock = new Object();

                Thread t = new Thread(new ParameterizedThreadStart(CloseEventWaitThread));
                t.Start(eventname);

                log("adding print job " + args[1]);
                try
                {
                    q.AddJob(filename, args[1], false);
                }
                catch (Exception)
                {
                    // Stops the event waiter so a failed AddJob ends with the error code instead
                    // of leaving the process waiting on the event.
                    t.Abort();
                    throw;
                }
                log("print job added");

                // Polls every 50 ms until the waiter thread reports that the event was received.
                while (!getIsFinished())
                {
                    log("Waiting");
                    Thread.Sleep(50);
                }
                log("Wait finished, got stuff");

                t.Abort();
                log("Thread aborted");
            }
            catch (Exception)
            {
                return ERROR_UNHANDLED_EXCEPTION;
            }

            log("Return 0");
            return 0;
        }
    }
}

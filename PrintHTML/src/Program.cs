/*
 * Prints one HTML file and then keeps the process alive until another process signals a named
 * close event. Main reads logging and compatibility flags from an ini file beside the executable,
 * starts a background thread that waits on the event, and hands the file to HtmlPrinter. It then
 * polls a lock-guarded flag that the waiter thread sets once the event fires. The waiter also ends
 * the process itself three seconds later, and also ends it at once if the event cannot be opened.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Security.AccessControl;

namespace PrintHTML
{
    class Program
    {
        static bool logEnabled = false;

        public const string VERSION_STR = "14.5.4.343";
        public const string COPYYEAR = "2016";
        const int ERROR_BAD_ARGUMENTS = 160;
        const int ERROR_UNHANDLED_EXCEPTION = 574;
        const int ERROR_HTML_CLOSEEVENT_INVALID_HANDLE = 96;

        [DllImport("kernel32.dll")]
        static extern uint GetPrivateProfileInt(
           string lpAppName,
           string lpKeyName,
           int nDefault,
           string lpFileName);

        /// <summary>
        /// Written by the waiter thread and read by Main's polling loop, both under isFinishedLock,
        /// which Main must create before it starts that thread.
        /// </summary>
        static volatile bool isFinished    = false;
        static object        isFinishedLock;

        static private bool getIsFinished()
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(isFinishedLock, ref gotLock);
                return isFinished;
            }
            finally
            {
                if (gotLock) Monitor.Exit(isFinishedLock);
            }
        }

        static private void setIsFinished(bool value)
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(isFinishedLock, ref gotLock);
                isFinished = value;
            }
            finally
            {
                if (gotLock) Monitor.Exit(isFinishedLock);
            }
        }
        /// <summary>
        /// Blocks until the named event is signalled; if no event by that name exists, the process
        /// exits with ERROR_HTML_CLOSEEVENT_INVALID_HANDLE. After the signal it sets the flag,
        /// gives Main three seconds to stop, then exits the process with code 1.
        /// </summary>
        static private void CloseEventWaitThread(object eventname)
        {
            try
            {
                EventWaitHandle closeEvent = EventWaitHandle.OpenExisting((String)eventname, EventWaitHandleRights.Synchronize);
                closeEvent.WaitOne();
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                Program.Log("Cannot open CloseEvent");
                Environment.Exit(ERROR_HTML_CLOSEEVENT_INVALID_HANDLE);
                throw;
            }
            setIsFinished(true);

            Thread.Sleep(3000);
            Environment.Exit(1);
        }
        /// <summary>
        /// Does nothing unless the ini flag turned logging on, and swallows write failures so
        /// logging cannot stop printing.
        /// </summary>
        public static void Log(string msg)
        {
            if (logEnabled)
                try
                {
                    File.AppendAllText("c:\\temp\\DradaToLog.txt",
                        DateTime.Now.ToString()
                        + ": " + msg + Environment.NewLine
                        );
                }
                catch { }
        }


        [STAThread]
        [HandleProcessCorruptedStateExceptions]
        static int Main(string[] args)
        {
            // The file to print and the close-event argument are both required.
            if (args.Length < 2)
            {
                return ERROR_BAD_ARGUMENTS;
            }
            try
            {
                string path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                path = Path.Combine(path, "ZalbeRel.ini");

                // GetPrivateProfileInt returns the default 0 when the file or key is missing, so
                // logging stays off; any nonzero value turns it on.
                logEnabled = Convert.ToBoolean(GetPrivateProfileInt("Debug", "LogEnabled", 0, path));

                bool disableCompRendering = Convert.ToBoolean(GetPrivateProfileInt("HTML Settings", "Disable compatibility mode", 0, path));

                // The event name is the second argument without its first two characters and
                // without any double quotes.
                string wait_for_close_event = args[1].Substring(2).Replace("\"", "");

                isFinished = false;
                isFinishedLock = new object();

                Thread t = new Thread(new ParameterizedThreadStart(CloseEventWaitThread));
                // A background waiter does not keep the process alive once Main has returned, also
                // when printing failed and Main returns the error code.
                t.IsBackground = true;
                t.Start(wait_for_close_event);

                HtmlPrinter htmlPrinter = new HtmlPrinter(disableCompRendering);
                htmlPrinter.Print(args[0]);
                Log("Started waiting");
                int countUp = 0;
                // Sleeps 50 ms per pass; countUp wraps at 20, so "waiting" is logged about once a
                // second.
                while (!getIsFinished())
                {
                    countUp++;
                    if ((countUp % 20) == 0)
                    {
                        Log("waiting");
                        countUp = 0;
                    }
                    Thread.Sleep(50);
                }
                Log("Finished printing");
                t.Abort();
            }
            catch (Exception ex)
            {
                // Any exception from reading settings, loading or printing becomes
                // ERROR_UNHANDLED_EXCEPTION.
                Program.Log("Error Exception: " + ex.ToString());
                return ERROR_UNHANDLED_EXCEPTION;
            }
            return 0;
        }
    }
}

/*
 * Runs a console helper that prints an email through EmailPrinter and reports the outcome to its
 * caller twice: as the process exit code and as a fixed-size binary record on standard output.
 * Main checks the argument count, reads a debug switch from BiAutoPrint.ini beside the executable,
 * then passes the first five arguments to Print, while the sixth is only logged. On a non-zero
 * result the record carries the static iErrorID and sErrorMSG rather than the returned value.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.IO;

namespace BiPrintEmail
{
    internal static class Program
    {
        public const string VERSION_STR = "14.5.4.343";
        public const string COPYYEAR = "2015";

        public static int iErrorID = 0;
        public static string sErrorMSG = "";

        private const int BIAP_ERROR_BAD_ARGUMENTS = 160;

        public const int BIAP_ERROR_UNHANDLED_EXCEPTION = 574;
        public const int BIAP_ERROR_LOAD_EMAIL_FILE = 133;
        public const int BIAP_ERROR_DECRYPT_EMAIL = 134;
        public const int BIAP_ERROR_PRINT_EMAIL_BODY = 135;
        public const int BIAP_ERROR_END_PRINT_EMAIL_BODY = 136;
        public const int BIAP_ERROR_PRINT_EMAIL_ATTACHMENT = 137;
        public const int BIAP_ERROR_END_PRINT_EMAIL_ATTACHMENT = 138;
        public const int BIAP_ERROR_FILE_PATH_IS_TOO_LONG = 139;

        /// <summary>
        /// Stays false until Main reads the INI, so Log calls made before that write nothing.
        /// </summary>
        private static bool logEnabled = false;

        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileInt(
          string lpAppName,
          string lpKeyName,
          int nDefault,
          string lpFileName);

        public static void Log(string msg)
        {
            if (logEnabled)
            {
                // Write failures are swallowed so that logging can never abort a print job.
                try
                {
                    File.AppendAllText(@"c:\temp\BiPrintEmailLog.txt", DateTime.Now + ": " + msg + Environment.NewLine);
                }
                catch { }
            }
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch in Main also receive
        /// corrupted-state exceptions such as access violations, so even those end in
        /// BIAP_ERROR_UNHANDLED_EXCEPTION and an output record.
        /// </summary>
        [STAThread]
        [HandleProcessCorruptedStateExceptions]
        static int Main(string[] args)
        {
            if (args.Length < 6)
            {
                SendSTDOMsg(1, "Invalid arguments number counter. One or more parameter(s) is missing.");
                return BIAP_ERROR_BAD_ARGUMENTS;
            }

            try
            {                
                string sBiAutoPrintIni = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                sBiAutoPrintIni = Path.Combine(sBiAutoPrintIni, "BiAutoPrint.ini");
                // GetPrivateProfileInt returns the default 0 when the key or file is missing, and
                // any non-zero value, for example LogEnabled=2, converts to true.
                logEnabled = Convert.ToBoolean(GetPrivateProfileInt("Debug", "LogEnabled", 0, sBiAutoPrintIni));

                Log("BiAutoPrint Email helper (BiPrintEmail) " + VERSION_STR);
                Log("Starting email helper with following parameters: " + args[0] + " - " + args[1] + " - " + args[2] + " - " + args[3] + " - " + args[4] + " - " + args[5]);

                EmailPrinter emailPrinter = new EmailPrinter();
                int iRes = emailPrinter.Print(args[0], args[1], args[2], args[3], args[4]);
                Log("Finished printing: " + iRes);

                if (iRes == 0)
                    SendSTDOMsg(iRes, "OK");
                else
                    SendSTDOMsg(iErrorID, sErrorMSG);

                return iRes;
            }
            catch (Exception fe) 
            {
                Log("Error Exception: " + fe.ToString()); 

                SendSTDOMsg(1, fe.Message);
                return BIAP_ERROR_UNHANDLED_EXCEPTION; 
            }
        }

        # region Structs
        /// <summary>
        /// Pack 1 with Unicode gives a 2052-byte record: a 4-byte code followed by 1024 UTF-16
        /// characters (2048 bytes), with longer messages truncated and null-terminated to fit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        private struct APErrorInfo
        {
            public int iLastError;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string szErrorInfo;
        }
        #endregion

        #region Utils
        private static byte[] StructureToByteArray(object obj)
        {
            int len = Marshal.SizeOf(obj);
            byte[] arr = new byte[len];
            IntPtr ptr = Marshal.AllocHGlobal(len);
            Marshal.StructureToPtr(obj, ptr, true);
            Marshal.Copy(ptr, arr, 0, len);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        #endregion

        #region Public methods
        public static void SendSTDOMsg(int iErrorCode, string sErrorMsg)
        {
            APErrorInfo apStruct;
            apStruct.iLastError = iErrorCode;
            apStruct.szErrorInfo = sErrorMsg;

            byte[] arr = StructureToByteArray(apStruct);

            // The bytes are written without Console text encoding, so callers receive the binary
            // layout of APErrorInfo rather than readable text.
            Stream str = Console.OpenStandardOutput();
            str.Write(arr, 0, arr.Length);
        }
        #endregion
    } // Program
}

/*
 * Prints an email file through a native print library. It loads the message with Rebex.Mail,
 * strips signatures, decrypts it and reduces it to an HTML body, then writes the body as an MHT
 * file and each attachment as its own file in a fresh temp directory. Each of those files is then
 * passed to the native library in turn. Print turns its flag digits into choices for body,
 * attachments, merging and subfolders, and works out an output path and mode for each file. It
 * returns 0 or an error code, storing details in Program's error fields, and the 32-bit or 64-bit
 * library chosen once per call serves every native call in that run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rebex.Mail;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Web;

namespace BiPrintEmail
{
    class EmailPrinter
    {        
        public const string VERSION_STR = "14.5.2.327";
        public const string COPYYEAR = "2016";
        
        //BI Autoprint
        [DllImport("BiAutoPrint.dll", EntryPoint = "BIAPInitialize", CharSet = CharSet.Unicode)]
        private static extern bool BIAPInitialize();
        /// <summary>
        /// The 32-bit library's entry points. Each has a twin below that binds the same entry point
        /// name in the 64-bit library, and Is64Bit decides which set a run uses.
        /// </summary>
        [DllImport("BiAutoPrint.dll", EntryPoint = "BIAPUnInitialize", CharSet = CharSet.Unicode)]        
        private static extern bool BIAPUnInitialize();        
        /// <summary>
        /// Takes a printer name, an input file, an integer output mode and an output file name. It
        /// is called once for the body and once for each attachment, and a false return means the
        /// reason must be read with BIAPGetLastError.
        /// </summary>
        [DllImport("BiAutoPrint.dll", EntryPoint = "BIAPStartPrintingExW", CharSet = CharSet.Unicode)]
        private static extern bool BIAPStartPrintingEx(string szPrinter, string szFileName, 
                                                 int OutPutMode,                                                 
                                                 string OutputFileName);
        [DllImport("BiAutoPrint.dll", EntryPoint = "BIAPEndPrinting", CharSet = CharSet.Unicode)]
        private static extern bool BIAPEndPrinting();        
        [DllImport("BiAutoPrint.dll", EntryPoint = "BIAPGetLastError", CharSet = CharSet.Unicode)]
        private static extern short BIAPGetLastError();                
        //BIAPError     
        [DllImport("BiAutoPrint.dll", EntryPoint = "BIAPGetErrorStringW", CharSet = CharSet.Unicode)]
        private static extern IntPtr BIAPGetErrorString_x86(int errorCode);
        //BI APrint - 64 bit
        [DllImport("BiAutoPrintx.dll", EntryPoint = "BIAPInitialize", CharSet = CharSet.Unicode)]
        private static extern bool BIAPInitialize_x64();
        /// <summary>
        /// The 64-bit twin of BIAPStartPrintingEx, called with exactly the same arguments when the
        /// process is 64-bit.
        /// </summary>
        [DllImport("BiAutoPrintx.dll", EntryPoint = "BIAPStartPrintingExW", CharSet = CharSet.Unicode)]
        private static extern bool BIAPStartPrintingEx_x64(string szPrinter, string szFileName,
                                                 int OutPutMode,
                                                 string OutputFileName);
        [DllImport("BiAutoPrintx.dll", EntryPoint = "BIAPGetLastError", CharSet = CharSet.Unicode)]
        private static extern short BIAPGetLastError_x64();
        [DllImport("BiAutoPrintx.dll", EntryPoint = "BIAPUnInitialize", CharSet = CharSet.Unicode)]
        private static extern bool BIAPUnInitialize_x64();
        [DllImport("BiAutoPrintx.dll", EntryPoint = "BIAPEndPrinting", CharSet = CharSet.Unicode)]
        private static extern bool BIAPEndPrinting_x64();
        [DllImport("BiAutoPrintx.dll", EntryPoint = "BIAPGetErrorStringW", CharSet = CharSet.Unicode)]
        private static extern IntPtr BIAPGetErrorString_x64_(int errorCode);
        
        /// <summary>
        /// The native call returns a pointer to a UTF-16 string, which is copied into a managed
        /// string up to its terminating null. The pointer is not freed here.
        /// </summary>
        private string BIAPGetErrorString(int iError)
        {
            IntPtr ptrStr = BIAPGetErrorString_x86(iError);
            return Marshal.PtrToStringUni(ptrStr);            
        }

        /// <summary>
        /// The 64-bit counterpart of BIAPGetErrorString, used in the error messages whenever
        /// Is64Bit chose the 64-bit library.
        /// </summary>
        private string BIAPGetErrorString_x64(int iError) {
            IntPtr ptrStr = BIAPGetErrorString_x64_(iError);
            return Marshal.PtrToStringUni(ptrStr);
        }

        /// <summary>
        /// The native library must match the process, not the OS: a 32-bit process on 64-bit
        /// Windows loads the 32-bit library.
        /// </summary>
        private bool Is64Bit() {
            return Environment.Is64BitProcess;
        }

        /// <summary>
        /// Builds the temp path for an attachment and makes sure it lands strictly inside tempDir,
        /// or throws IOException. Path.GetFileName first drops any folder parts, so "..\\..\\x.txt"
        /// becomes "x.txt" and stays inside. A name of ".." resolves to the parent folder, so it
        /// fails the StartsWith test. An empty name resolves to tempDir itself without a trailing
        /// separator, and it fails too. A null name makes Path.Combine throw, and Print's general
        /// catch reports that.
        /// </summary>
        private static string GetAttachmentPath(string tempDir, string attachmentName)
        {
            string fileName = Path.GetFileName(attachmentName);
            string fullPath = Path.GetFullPath(Path.Combine(tempDir, fileName));
            // Adding one trailing separator makes the prefix test match whole folder names only,
            // so a sibling folder such as "<temp>abc" cannot pass as a child. The length test
            // rejects a path that is the folder itself.
            string baseDir = Path.GetFullPath(tempDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case because Windows paths are case-insensitive.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || fullPath.Length == baseDir.Length)
            {
                throw new IOException("Invalid attachment file name: " + attachmentName);
            }
            return fullPath;
        }

        /// <summary>
        /// Returns false while the file is absent and true once it can be opened for reading. If
        /// opening throws, for example while the writer still holds the file, it sleeps 100 ms and
        /// tries again by calling itself. Callers spin on it until it returns true.
        /// </summary>
        private bool CheckFileHasCopied(string FilePath)
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    using (FileStream fs = File.OpenRead(FilePath))
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                Thread.Sleep(100);
                return CheckFileHasCopied(FilePath);
            }
        }

        /// <summary>
        /// Returns 0 on success. On failure it returns one of Program's error codes, or the native
        /// library's last error widened from short. Before most failure returns it also sets
        /// Program.iErrorID and Program.sErrorMSG, or reports through Program.SendSTDOMsg. The
        /// native library is initialized only after the email loads, so a load failure returns
        /// before any native call is made.
        /// </summary>
        internal int Print(string sFileName, string sOutputPath, string sPrinter, string iFlag, string ipMode)
        {
            Program.Log("Start printing: File name: " + sFileName + ", Output Path: " + sOutputPath + ", Printer: " + sPrinter + ", flag: " + iFlag + ", Print Mode: " + ipMode);
            // The flag is parsed as a decimal int and written as eight hex digits, and the last
            // three digits carry the options. For example, "273" is 0x111, which gives "00000111":
            // subfolder "1", merge "1" and printing "1". "18" is 0x12, which gives "00000012":
            // subfolder "0", merge "1" and printing "2".
            string sFlag = int.Parse(iFlag).ToString("X8");
            Program.Log("Flag: " + sFlag);

            #region prepare
            // Digit 5 sets the subfolder option, digit 6 sets merging and digit 7 sets what gets
            // printed. These overwrite the instance fields of the same names on every call.
            sCreateDir = sFlag[5].ToString();
            Program.Log("Create Directory: " + sCreateDir);
            sMerge = sFlag[6].ToString();
            Program.Log("Merge: " + sMerge);
            sPrinting = sFlag[7].ToString();            
            Program.Log("Print Mode: " + sPrinting);

            Program.Log("Output Mode: " + ipMode);
            // A non-numeric ipMode makes int.Parse throw here, which is outside the try block
            // below.
            int ipOutputMode = int.Parse(ipMode);
            
            #endregion
            
            #region End prepare
            
            // This keeps the mode as parsed, before the merge bit below can be ORed in. Several
            // attachment branches restore it after the body pass has changed ipOutputMode.
            int ipOutPutModeOld = ipOutputMode;
            bool isPrintBody = true;
            bool isPrintAttachment = true;
            bool isMerge = true;
            bool isSubDir = false;

            // Any printing digit other than "1", "2" or "4" leaves both flags at their default of
            // true, so the body and the attachments are both printed.
            if (sPrinting == "1")
            {
                isPrintBody = true;
                isPrintAttachment = true;
                Program.Log("Printing email body and attachment(s)");
            }
            else if (sPrinting == "2")
            {
                isPrintBody = true;
                isPrintAttachment = false;
                Program.Log("Printing only email body");
            }
            else if (sPrinting == "4")
            {
                isPrintBody = false;
                isPrintAttachment = true;
                Program.Log("Printing only attachment(s)");
            }

            if (sMerge == "1")
            {
                isMerge = true;
                // Only modes "2" and "6" get the 0x0008 bit, which turns 2 into 10 and 6 into 14.
                // Mode "2" keeps this value for the body pass, because that branch below does not
                // reassign ipOutputMode.
                if (ipMode == "2" || ipMode == "6")
                    ipOutputMode |= 0x0008;
                Program.Log("Merge is enabled");
            }
            else if (sMerge == "2" || sMerge == "0")
            {
                isMerge = false;
                Program.Log("Merge is disabled");
            }

            if (sCreateDir == "1")
            {
                isSubDir = true;
                Program.Log("Create separated directory for email body and attachments");
            }            
            #endregion
            
            #region Load email            
            // The printer name is kept on the instance. This method itself always uses the
            // sPrinter parameter.
            _printer = sPrinter;
            string emailBodyName = string.Empty;
            string emailBodyTempFile = string.Empty;
            string emailTempDir = string.Empty;
            List<string> removedAttachments = new List<string>();
            // Bitness is read once, so the initialize, start, end and error calls in this run all
            // go to the same library.
            bool m_bIs64 = Is64Bit();
            try
            {
                MailMessage mailMessage = new MailMessage();                
                #region load
                try
                {
                    mailMessage.Load(sFileName);
                }
                catch (Exception exLoadEmail)
                {
                    Program.Log("Error loading email file: " + exLoadEmail.Message);
                    Program.iErrorID = Program.BIAP_ERROR_LOAD_EMAIL_FILE;
                    Program.sErrorMSG = exLoadEmail.Message;
                    return Program.BIAP_ERROR_LOAD_EMAIL_FILE;
                }

                #endregion
                #region Load the control and check errors

                // If initialization fails, the library's last error code is returned as is, and
                // Program's error fields are not set.
                if (!m_bIs64)
                {
                    Program.Log("Initialize (32-bit)");
                    if (BIAPInitialize() == false)
                    {
                        return BIAPGetLastError();
                    }
                }
                else
                {
                    Program.Log("Initialize (64-bit)");
                    if (BIAPInitialize_x64() == false)
                    {
                        return BIAPGetLastError_x64();
                    }
                }
                #endregion
                #region strip signature
                // An outer signature is removed before decryption, a signature found inside the
                // decrypted content after it, and both before the body is rewritten, so the saved
                // MHT holds the plain content.
                if (mailMessage.IsSigned)
                {
                    Program.Log("Remove signature from email file");
                    mailMessage.RemoveSignature();
                }
                #endregion
                #region decrypt
                if (mailMessage.IsEncrypted)
                {
                    Program.Log("Encrypted mail");
                    if (!mailMessage.CanDecrypt)
                    {
                        Program.Log("Error decrypting mail");
                        Program.iErrorID = Program.BIAP_ERROR_DECRYPT_EMAIL;
                        Program.sErrorMSG = "Error encrypte email file";
                        return Program.BIAP_ERROR_DECRYPT_EMAIL;
                    }
                    else
                    {
                        Program.Log("Decrypt mail");
                        mailMessage.Decrypt();
                        if (mailMessage.IsSigned)
                        {
                            Program.Log("Remove signature from decrypted email file");
                            mailMessage.RemoveSignature();
                        }
                    }
                }
                #endregion
                #region remove all but HTML
                // A message with only a text body gets an HTML body made by HTML-encoding the text
                // inside <pre>. The encoding keeps the text literal, so "a < b" becomes "a &lt;
                // b", and <pre> keeps its line breaks. With neither body present the HTML body is
                // set empty, so there is still something to save and print.
                if (!mailMessage.HasBodyHtml)
                {
                    Program.Log("Email HTML body is empty");
                    if (mailMessage.HasBodyText)
                    {
                        Program.Log("Encoding email text body to html");
                        mailMessage.BodyHtml = "<pre>" + HttpUtility.HtmlEncode(mailMessage.BodyText) + "</pre>";
                    }
                    else
                    {
                        Program.Log("Email text body is empty");
                        mailMessage.BodyHtml = string.Empty;
                    }
                }
                Program.Log("Remove all non-HTML bodies");
                // After RemoveAt the next view moves down into index i, so i is stepped back to
                // check that index again. With views [plain, plain, html], i stays at 0 through
                // both removals and the HTML view is kept.
                for (int i = 0; i < mailMessage.AlternateViews.Count; i++)
                {
                    if (mailMessage.AlternateViews[i].ContentType.MediaType != "text/html")
                    {
                        mailMessage.AlternateViews.RemoveAt(i);
                        i--;
                    }
                }
                #endregion
                #region Save attachment and body
                // A new GUID-named folder per call keeps files from separate runs, or from
                // attachments with common names, apart.
                emailTempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Program.Log("Temp directory: " + emailTempDir);
                System.IO.Directory.CreateDirectory(emailTempDir);
                // The body file is named after the input email. "C:\\in\\Report.eml" becomes
                // "Report", and the body is saved as "<temp>\\Report.mht".
                emailBodyName = Path.GetFileNameWithoutExtension(sFileName);                
                Program.Log("File name without extension: " + emailBodyName);
                emailBodyTempFile = Path.Combine(emailTempDir, emailBodyName + ".mht");
                Program.Log("Path of Output MHT file: " + emailBodyTempFile);

                // The attachments are saved in message order, and removedAttachments keeps that
                // order for the printing loop below.
                foreach (Attachment attachment in mailMessage.Attachments)
                {
                    string sNewFileName = GetAttachmentPath(emailTempDir, attachment.FileName);
                    // Attachments may share a file name: a later one gets a number, so that none
                    // overwrites another.
                    for (int n = 2; File.Exists(sNewFileName); n++)
                    {
                        // If "a.pdf" already exists the next try is "a (2).pdf", then "a (3).pdf",
                        // and so on. Each candidate goes through the same folder check.
                        sNewFileName = GetAttachmentPath(emailTempDir, Path.GetFileNameWithoutExtension(attachment.FileName) + " (" + n + ")" + Path.GetExtension(attachment.FileName));
                    }
                    Program.Log("Saving attachment: " + sNewFileName);
                    attachment.Save(sNewFileName);
                    // The loop waits until the saved file exists and can be opened before the next
                    // step continues.
                    while (!CheckFileHasCopied(sNewFileName))
                    {
                    }
                    Program.Log("Adding attachment to file list: " + sNewFileName);
                    removedAttachments.Add(sNewFileName);
                }
                Program.Log("Removing attachments");
                // Removing index 0 until the collection is empty strips every attachment from the
                // message, so the saved MHT holds only the body. The attachments are still printed
                // from their own temp files.
                while (mailMessage.Attachments.Count > 0)
                {
                    mailMessage.Attachments.RemoveAt(0);
                }
                Program.Log("Saving email body: " + emailBodyTempFile);
                // This MHT file is the input the native library receives for the body pass.
                mailMessage.Save(emailBodyTempFile);
                while (!CheckFileHasCopied(emailBodyTempFile))
                {
                }
                #endregion
            }
            catch (PathTooLongException pathEx)
            {
                Program.Log(pathEx.ToString());
                Program.SendSTDOMsg(Program.BIAP_ERROR_FILE_PATH_IS_TOO_LONG, pathEx.Message);
                return Program.BIAP_ERROR_FILE_PATH_IS_TOO_LONG;
            }
            catch (Exception ex)
            {
                Program.Log(ex.ToString());
                Program.SendSTDOMsg(1, ex.Message);
                return Program.BIAP_ERROR_UNHANDLED_EXCEPTION;
            }
            
            #endregion
            // The same result variable is reused for the body call and each attachment call.
            bool bPrinting = false;
            #region Printing
            string outputFile = string.Empty;
            if (isPrintBody)
            {
                // Mode "0" passes an empty output name with the mode as parsed. Any ipMode string
                // not listed here also leaves outputFile empty.
                if (ipMode == "0")
                {
                    outputFile = "";
                }
                else if (ipMode == "1")
                {
                    // Mode "1" forces output mode 6 and builds the output name under sOutputPath
                    // from the email name. With sOutputPath "D:\\out" and the name "Report ", the
                    // folder is "D:\\out\\Report" with trailing spaces trimmed, and the file
                    // inside is "Report " with the name left untrimmed.
                    if (isSubDir)
                    {
                        ipOutputMode = 6;
                        outputFile = Path.Combine(sOutputPath, emailBodyName.TrimEnd(), emailBodyName);
                        if (System.IO.Directory.Exists(Path.Combine(sOutputPath, emailBodyName.TrimEnd())) == false)
                        {
                            System.IO.Directory.CreateDirectory(Path.Combine(sOutputPath, emailBodyName.TrimEnd()));
                        }
                    }
                    else
                    {
                        ipOutputMode = 6;
                        outputFile = Path.Combine(sOutputPath, emailBodyName);
                    }
                }
                else if (ipMode == "2")
                {
                    // Here sOutputPath is a full file path. "D:\\out\\Job.pdf" becomes
                    // "D:\\out\\Job\\Job.pdf", and the "Job" folder is created if it is missing.
                    if (isSubDir)
                    {
                        outputFile = Path.Combine(Path.GetDirectoryName(sOutputPath), Path.GetFileNameWithoutExtension(sOutputPath).TrimEnd(), Path.GetFileNameWithoutExtension(sOutputPath) + Path.GetExtension(sOutputPath));
                        if (System.IO.Directory.Exists(Path.GetDirectoryName(outputFile)) == false)
                        {
                            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                        }
                    }
                    else
                    {
                        outputFile = sOutputPath;
                    }
                }
                else if (ipMode == "6")
                {
                    // Here sOutputPath is treated as a folder. "D:\\out\\Job" becomes
                    // "D:\\out\\Job\\Report", and the folder is created first if needed.
                    if (isSubDir)
                    {
                        if (System.IO.Directory.Exists(sOutputPath.TrimEnd()) == false)
                        {
                            System.IO.Directory.CreateDirectory(sOutputPath.TrimEnd());
                        }
                        outputFile = Path.Combine(sOutputPath.TrimEnd(), emailBodyName);
                    }
                    else
                    {
                        outputFile = sOutputPath;
                    }
                }
                else if (ipMode == "10")
                {
                    outputFile = sOutputPath;
                }
                else if (ipMode == "14")
                {
                    outputFile = sOutputPath;
                }

                // The saved MHT is passed as the input, with the mode and output name chosen
                // above.
                if (!m_bIs64)
                {
                    Program.Log("Call BIAPStartPrintingEx" + ", Printer: " + sPrinter + ", Input File: " + emailBodyTempFile + ", Output mode: " + ipOutputMode + ", Output path: " + outputFile);
                    bPrinting = BIAPStartPrintingEx(sPrinter, emailBodyTempFile, ipOutputMode, outputFile);
                }
                else
                {
                    Program.Log("Call BIAPStartPrintingEx_x64" + ", Printer: " + sPrinter + ", Input File: " + emailBodyTempFile + ", Output mode: " + ipOutputMode + ", Output path: " + outputFile);
                    bPrinting = BIAPStartPrintingEx_x64(sPrinter, emailBodyTempFile, ipOutputMode, outputFile);
                }

                if (!bPrinting)
                {
                    if (m_bIs64)
                    {
                        // The message is built from the error number and the library's error text,
                        // followed by the body's file name. Removing "<temp>\\" shortens a path
                        // such as "<temp>\\Report.mht" in the text to "Report.mht". The native
                        // error code itself becomes the return value.
                        string strMsg = "Error " + BIAPGetLastError_x64().ToString() + ": " + BIAPGetErrorString_x64(BIAPGetLastError_x64()).Replace(emailTempDir + "\\", "") + "; " + Path.GetFileName(emailBodyTempFile);
                        Program.Log("Error printing (64-bit): " + emailBodyTempFile + ": " + strMsg);
                        Program.iErrorID = Program.BIAP_ERROR_PRINT_EMAIL_BODY;
                        Program.sErrorMSG = strMsg;
                        return BIAPGetLastError_x64();
                    }
                    else
                    {
                        string strMsg = "Error: " + BIAPGetLastError().ToString() + ": " + BIAPGetErrorString(BIAPGetLastError()).Replace(emailTempDir + "\\", "") + "; " + Path.GetFileName(emailBodyTempFile);
                        Program.Log("Error printing (32-bit): " + emailBodyTempFile + ": " + strMsg);
                        Program.iErrorID = Program.BIAP_ERROR_PRINT_EMAIL_BODY;
                        Program.sErrorMSG = strMsg;
                        return BIAPGetLastError();
                    }
                }

                // Each successful start call is closed with an end call before the next file is
                // started. If the end call fails, its error is returned and no attachments are
                // printed.
                if (!m_bIs64)
                {
                    Program.Log("Call EndPrinting (32-bit)");
                    if (!BIAPEndPrinting())
                    {
                        string strMsg = "Error " + BIAPGetLastError().ToString() + ": " + BIAPGetErrorString(BIAPGetLastError()).Replace(emailTempDir + "\\", "") + "; " + Path.GetFileName(emailBodyTempFile);
                        Program.iErrorID = Program.BIAP_ERROR_END_PRINT_EMAIL_BODY;
                        Program.sErrorMSG = strMsg;
                        Program.Log("Error EndPrinting (32-bit): " + strMsg);
                        return BIAPGetLastError();
                    }
                }
                else
                {
                    Program.Log("Call EndPrinting (64-bit)");
                    if (!BIAPEndPrinting_x64())
                    {
                        string strMsg = "Error " + BIAPGetLastError_x64().ToString() + ": " + BIAPGetErrorString_x64(BIAPGetLastError_x64()).Replace(emailTempDir + "\\", "") + "; " + Path.GetFileName(emailBodyTempFile);
                        Program.iErrorID = Program.BIAP_ERROR_END_PRINT_EMAIL_BODY;
                        Program.sErrorMSG = strMsg;
                        Program.Log("Error EndPrinting (64-bit): " + strMsg);
                        return BIAPGetLastError_x64();
                    }
                }
            }
            // Each saved attachment is printed separately, in the order it was saved. The first
            // failure returns at once, so later attachments are not printed.
            if (isPrintAttachment)
            {
                Program.Log("Print attachment(s)");
                foreach (string strFileName in removedAttachments)
                {
                    if (isMerge)
                    {
                        // When merging, modes 1, 2 and 6 build exactly the same output name as the
                        // body pass. They set output mode 14, or 10 for mode "2", while mode "0"
                        // goes back to the parsed mode.
                        if (ipMode == "0")
                        {
                            outputFile = "";
                            ipOutputMode = ipOutPutModeOld;
                            
                        }
                        else if (ipMode == "1")
                        {
                            if (isSubDir)
                            {
                                ipOutputMode = 14;
                                outputFile = Path.Combine(sOutputPath, emailBodyName.TrimEnd(), emailBodyName);
                                if (Directory.Exists(Path.Combine(sOutputPath, emailBodyName.TrimEnd())) == false)
                                {
                                    Directory.CreateDirectory(Path.Combine(sOutputPath, emailBodyName.TrimEnd()));
                                }
                            }
                            else
                            {
                                ipOutputMode = 14;
                                outputFile = Path.Combine(sOutputPath, emailBodyName);
                            }
                        }
                        else if (ipMode == "2")
                        {
                            if (isSubDir)
                            {
                                ipOutputMode = 10;
                                outputFile = Path.Combine(Path.GetDirectoryName(sOutputPath), Path.GetFileNameWithoutExtension(sOutputPath).TrimEnd(), Path.GetFileNameWithoutExtension(sOutputPath) + Path.GetExtension(sOutputPath));
                                if (System.IO.Directory.Exists(Path.GetDirectoryName(outputFile)) == false)
                                {
                                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                                }
                            }
                            else
                            {
                                ipOutputMode = 10;
                                outputFile = sOutputPath;
                            }
                            
                        }
                        else if (ipMode == "6")
                        {
                            if (isSubDir)
                            {
                                ipOutputMode = 14;
                                if (System.IO.Directory.Exists(sOutputPath.TrimEnd()) == false)
                                {
                                    System.IO.Directory.CreateDirectory(sOutputPath.TrimEnd());
                                }
                                outputFile = Path.Combine(sOutputPath.TrimEnd(), emailBodyName);
                            }
                            else
                            {
                                ipOutputMode = 14;
                                outputFile = sOutputPath;
                            }
                        }
                        else if (ipMode == "10")
                        {
                            outputFile = sOutputPath;
                            ipOutputMode = 10;
                        }
                        else if (ipMode == "14")
                        {
                            outputFile = sOutputPath;
                            ipOutputMode = 14;
                        }
                    }
                    else
                    {
                        // Without merging, each attachment gets its own output name, taken from
                        // its temp file name. Modes 0, 1, 2 and 6 go back to the mode as parsed.
                        if (ipMode == "0")
                        {
                            outputFile = "";
                            ipOutputMode = ipOutPutModeOld;
                        }
                        else if (ipMode == "1")
                        {
                            if (isSubDir)
                            {
                                // For mode "1" with subfolders, the output name is the folder
                                // "D:\\out\\Report" itself, created if missing. Without subfolders
                                // it is sOutputPath.
                                outputFile = Path.Combine(sOutputPath, emailBodyName.TrimEnd());
                                if (Directory.Exists(outputFile) == false)
                                {
                                    Directory.CreateDirectory(outputFile);
                                }
                            }
                            else
                            {
                                outputFile = sOutputPath;
                            }
                            ipOutputMode = ipOutPutModeOld;
                        }
                        else if (ipMode == "2")
                        {
                            if (isSubDir)
                            {
                                outputFile = Path.Combine(Path.GetDirectoryName(sOutputPath), Path.GetFileNameWithoutExtension(sOutputPath).TrimEnd(), Path.GetFileNameWithoutExtension(strFileName) + Path.GetExtension(sOutputPath));
                                if (System.IO.Directory.Exists(Path.GetDirectoryName(outputFile)) == false)
                                {
                                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                                }
                            }
                            else
                            {
                                outputFile = Path.Combine(Path.GetDirectoryName(sOutputPath), Path.GetFileNameWithoutExtension(strFileName) + Path.GetExtension(sOutputPath));
                            }
                            ipOutputMode = ipOutPutModeOld;
                        }
                        else if (ipMode == "6")
                        {
                            if (isSubDir)
                            {
                                // With "D:\\out\\Job" and "scan.png", this gives
                                // "D:\\out\\Job\\scan". Without subfolders, the parent of
                                // sOutputPath is used instead, which gives "D:\\out\\scan".
                                outputFile = Path.Combine(sOutputPath.TrimEnd(), Path.GetFileNameWithoutExtension(strFileName));
                                if (System.IO.Directory.Exists(sOutputPath.TrimEnd()) == false)
                                {
                                    System.IO.Directory.CreateDirectory(sOutputPath.TrimEnd());
                                }
                            }
                            else
                            {
                                outputFile = Path.Combine(Path.GetDirectoryName(sOutputPath), Path.GetFileNameWithoutExtension(strFileName));
                            }
                            ipOutputMode = ipOutPutModeOld;
                        }
                        else if (ipMode == "10")
                        {
                            ipOutputMode = 10;
                            outputFile = sOutputPath;
                        }
                        else if (ipMode == "14")
                        {
                            ipOutputMode = 14;
                            outputFile = sOutputPath;
                        }
                    }

                    // The attachment's temp path strFileName is the input passed to the library.
                    if (!m_bIs64)
                    {
                        Program.Log("Call BIAPStartPrintingEx" + ", Printer: " + sPrinter + ", Input File: " + emailBodyTempFile + ", Output mode: " + ipOutputMode + ", Output path: " + outputFile);
                        bPrinting = BIAPStartPrintingEx(sPrinter, strFileName, ipOutputMode, outputFile);
                    }
                    else
                    {
                        Program.Log("Call BIAPStartPrintingEx_x64" + ", Printer: " + sPrinter + ", Input File: " + emailBodyTempFile + ", Output mode: " + ipOutputMode + ", Output path: " + outputFile);
                        bPrinting = BIAPStartPrintingEx_x64(sPrinter, strFileName, ipOutputMode, outputFile);
                    }

                    if (!bPrinting)
                    {
                        if (m_bIs64)
                        {
                            // Same message format as for the body, but ending with the
                            // attachment's file name and recorded under the attachment error id.
                            string strMsg = "Error " + BIAPGetLastError_x64().ToString() + ": " + BIAPGetErrorString_x64(BIAPGetLastError_x64()).Replace(emailTempDir + "\\", "") + "; " + Path.GetFileName(strFileName);
                            Program.Log("Error printing (64-bit): " + strFileName + ": " + strMsg);
                            Program.iErrorID = Program.BIAP_ERROR_PRINT_EMAIL_ATTACHMENT;
                            Program.sErrorMSG = strMsg;
                            return BIAPGetLastError_x64();
                        }
                        else
                        {
                            string strMsg = "Error " + BIAPGetLastError().ToString() + ": " + BIAPGetErrorString(BIAPGetLastError()).Replace(emailTempDir + "\\", "") + "; " + Path.GetFileName(strFileName);
                            Program.Log("Error printing (32-bit): " + strFileName + ": " + strMsg);
                            Program.iErrorID = Program.BIAP_ERROR_PRINT_EMAIL_ATTACHMENT;
                            Program.sErrorMSG = strMsg;
                            return BIAPGetLastError();
                        }
                    }

                    // The end call closes this attachment's print job before the loop moves on to
                    // the next saved file.
                    if (!m_bIs64)
                    {
                        Program.Log("Call EndPrinting (32-bit)");
                        if (!BIAPEndPrinting())
                        {
                            string strMsg = "Error " + BIAPGetLastError().ToString() + ": " + BIAPGetErrorString(BIAPGetLastError()).Replace(emailTempDir + "\\", "") + "; " + Path.GetFileName(strFileName);
                            Program.iErrorID = Program.BIAP_ERROR_END_PRINT_EMAIL_ATTACHMENT;
                            Program.sErrorMSG = strMsg;
                            Program.Log("Error EndPrinting (32-bit): " + strMsg);
                            return BIAPGetLastError();
                        }
                    }
                    else
                    {
                        Program.Log("Call EndPrinting (64-bit)");
                        if (!BIAPEndPrinting_x64())
                        {
                            string strMsg = "Error " + BIAPGetLastError_x64().ToString() + ": " + BIAPGetErrorString_x64(BIAPGetLastError_x64()).Replace(emailTempDir + "\\", "") + "; " + Path.GetFileName(strFileName);
                            Program.iErrorID = Program.BIAP_ERROR_END_PRINT_EMAIL_ATTACHMENT;
                            Program.sErrorMSG = strMsg;
                            Program.Log("Error EndPrinting (64-bit): " + strMsg);
                            return BIAPGetLastError_x64();
                        }
                    }
                }
            }
            #endregion

            #region Remove temporary files
            // Files are deleted first, then subfolders recursively, and only then is the folder
            // itself removed. The non-recursive Directory.Delete requires an empty folder.
            if (Directory.Exists(emailTempDir))
            {
                Program.Log("Deleting temp directorty: " + emailTempDir);
                DirectoryInfo di = new DirectoryInfo(emailTempDir);
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo subDirectory in di.GetDirectories())
                {
                    subDirectory.Delete(true);
                }
                Directory.Delete(emailTempDir);
            }
            #endregion

            return 0;
        }
        public string _printer = string.Empty;
        public int _OutputMode = 6;
        public string _OutPutName = string.Empty;
        /// <summary>
        /// These three are overwritten from the flag digits at the start of every Print call. Their
        /// initial values are seen only before the first call.
        /// </summary>
        public string sPrinting = "1";
        public string sMerge = "0";
        public string sCreateDir = "0";        
    }
}

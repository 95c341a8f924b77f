/*
 * Runs a mail-dispatch tool whose behaviour is picked from the number of command-line arguments:
 * one argument sends a prepared job, two open the setup form, and five or six hand the work to a
 * background runner. For a job, the flow is ValidateArguments, then LoadConfiguration, then an
 * optional fallback from MAPI to SMTP, then LoadMessageSettings (which calls PrepareAttachments),
 * then SendThroughMapi or SendOverSmtp, and finally removal of the job's registry key. The steps
 * pass state through static fields. These are attachment names in FileNames, resolved against
 * SourceFolder, or one archive at ArchiveFullPath when UseSingleArchive is set. An SMTP send
 * completes later in OnWorkerCompleted, which clears IsBusy so that PumpMessagesWhileBusy returns.
 * SignalWaitingProcess sets a named event so that a process waiting on it can continue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using SevenZip;

using System.Collections;


internal static class Program
{
    /// <summary>
    /// ValidateArguments sets this from the argument count. Until then it holds single, the enum's
    /// zero value, so a rejected argument list still counts as single when SignalWaitingProcess
    /// runs.
    /// </summary>
    public static RunMode CurrentMode;
    public enum RunMode
    {
        single = 0,
        multiple = 1,
        silent = 2
    };

    /// <summary>
    /// quick sends through the MAPI session and send goes through SmtpMailSender. LoadConfiguration
    /// sets this from the profile's SendMode value of 0 or 1, and any other value leaves the
    /// default, quick. Main may switch quick to send when IsOutlookAvailable returns false.
    /// </summary>
    public static ArchiveStatus ArchiveState;
    public enum ArchiveStatus
    {
        quick = 0,
        send = 1
    };

    /// <summary>
    /// LoadConfiguration fills the profile values from here on only in the single and multiple
    /// modes; in silent mode they keep their defaults.
    /// </summary>
    public static bool UseSecureConnection ;
    public static string LocalFolder ;
    public static bool KeepLocalCopy ;
    public static string TempFolder ;
    public static bool IsSilent ;
    public static bool ShowRecipientsDialog ;
    /// <summary>
    /// Set to true just before an SMTP send starts and cleared at the end of OnWorkerCompleted;
    /// PumpMessagesWhileBusy loops on it.
    /// </summary>
    public static bool IsBusy ;
    public static bool WorkSucceeded ;
    public static bool DeleteLocalFiles ;
    public static bool NotifyOnFinish ;
    public static bool DeleteTempFilesAfter ;
    /// <summary>
    /// Read from the job key. DeleteTempFiles deletes the file at this path, which is separate from
    /// the ArchiveFullPath that PrepareAttachments builds.
    /// </summary>
    public static string ArchivePath ;
    /// <summary>
    /// Number of indexed items in the job. PrepareAttachments walks from 1 to this value, and a
    /// value above 3 forces a single archive.
    /// </summary>
    public static int ArchiveCount ;
    /// <summary>
    /// Read by PrepareAttachments. Code 37 turns on archiving with extra files, codes 26 to 29 add
    /// a companion file to each item, and codes 31 to 35 attach an instruction file.
    /// </summary>
    public static int FormatCode ;
    /// <summary>
    /// Overwritten for every item, so after PrepareAttachments it holds the folder of the last
    /// item; every name in FileNames is later joined to it.
    /// </summary>
    public static string SourceFolder ;
    /// <summary>
    /// True when FormatCode is 37 or there are more than 3 items. The items then go into one
    /// archive, and FileNames holds only that archive's name.
    /// </summary>
    public static bool UseSingleArchive ;

    /// <summary>
    /// Attachment file names without a folder. PrepareAttachments clears and refills it, and it can
    /// hold names of files that do not exist, or an empty string when no archive name was built.
    /// </summary>
    public static List<string> FileNames = new List<string>();

    public static string ArchiveFileName ;
    public static string ArchiveFullPath ;
    /// <summary>
    /// MissingFilesReport collects missing files for separate attachments and CompressionErrors
    /// does the same for the archive path. Both use the same line format, and only
    /// CompressionErrors is appended to the message body.
    /// </summary>
    public static string MissingFilesReport ;
    public static string CompressionErrors ;

    //variables for send
    public static SmtpMailSender MailSender;
    /// <summary>
    /// Passed to SmtpMailSender.Priority. This class never assigns it, so here it keeps its default
    /// of 0.
    /// </summary>
    public static int MailPriority;

    /// <summary>
    /// Message fields filled by LoadMessageSettings; LogonForm can edit the three recipient lists
    /// before sending.
    /// </summary>
    public static string MailFromName ;
    public static string MailTo ;
    public static string MailCc ;
    public static string MailBcc ;
    public static string MailSubject ;
    public static string MailBody ;

    /// <summary>
    /// The Windows Forms dialogs and forms below need a single-threaded apartment.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // On a bad argument list, any waiting process is still signalled before the exit with code
        // 1.
        if (!ValidateArguments())
        {
            SignalWaitingProcess();
            Environment.Exit(1);
        }

        // Silent mode skips the profile; its settings come from the command line passed to
        // BackgroundTaskRunner.
        if (CurrentMode != RunMode.silent)
            LoadConfiguration();

        if (CurrentMode == RunMode.multiple)
        {
            // Falls back to SMTP only when the profile asked for a MAPI send and
            // IsOutlookAvailable reports no client. A job already set to SMTP skips this whole
            // check.
            if (ArchiveState == ArchiveStatus.quick && IsOutlookAvailable() == false)
            {
                ArchiveState = ArchiveStatus.send;
                // Runs that must not prompt only log the switch. Without an SMTP host, they remove
                // the job key and exit with code 0.
                if (IsSilent || ShowRecipientsDialog)
                {
                    AttachmentHelper.WriteLog("Outlook is not available, PDEmailSender will send emails using the SMTP server configured in the profile");
                    if (IsSmtpConfigured(true) == false)
                    {
                        AttachmentHelper.WriteLog("Profile does not include SMTP server settings, działanie PDEmailSender przerwane");
                        ClearSettings();
                        Environment.Exit(0);
                    }
                }
                else
                {
                    // Each Yes checks the SMTP host. If the host is missing, it runs SetupForm and
                    // checks again without a message, and the question changes to offer the setup
                    // window again. The loop ends when a host is found, or on No, which removes
                    // the job key and exits.
                    bool configured = false;
                    string question = "Microsoft Outlook is not available, PDEmailSender could send emails using the SMTP server configured in the profile.\nDo you wish to continue?";

                    while (configured == false)
                    {
                        DialogResult answer = MessageBox.Show(question, "PD Email Sender", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (answer == DialogResult.Yes)
                        {
                            if (IsSmtpConfigured(true) == true)
                                configured = true;
                            else
                            {
                                SetupForm setupForm = new SetupForm();
                                Application.Run(setupForm);
                                if (IsSmtpConfigured(false) == true)
                                    configured = true;

                                question = "SMTP server is not configured, PDEmailSender cannot continue sending.\nDo you want to display SMTP configuration window?";
                            }
                        }
                        else
                        {
                            AttachmentHelper.WriteLog(".Maksymalizować Outlook i sprawdź, czy nie ma okien dialogowych wyświetlanych przez program Outlook. Ewentualnie włączenie program Outlook w trybie offline");
                            MessageBox.Show(".Maksymalizować Outlook i sprawdź, czy nie ma okien dialogowych wyświetlanych przez program Outlook. Ewentualnie włączenie program Outlook w trybie offline","PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            ClearSettings();
                            Environment.Exit(0);
                        }
                    }
                }
            }   //wysyłka

            // Must follow the fallback above, because LoadMessageSettings picks the stored message
            // fields by ArchiveState and also builds the attachments.
            LoadMessageSettings();

            if (ShowRecipientsDialog)
            {
                // Prefills the recipient dialog. Only an OK result copies the edited lists back
                // and sends; any other result just logs the cancellation.
                LogonForm recipientsForm = new LogonForm();
                recipientsForm.To  = MailTo;
                recipientsForm.Cc  = MailCc;
                recipientsForm.Bcc = MailBcc;

                Application.Run(recipientsForm);
                if (recipientsForm.DialogResult == DialogResult.OK)
                {
                    MailTo = recipientsForm.To ;
                    MailCc = recipientsForm.Cc ;
                    MailBcc = recipientsForm.Bcc;

                    // Neither send method changes ArchiveState, so at most one of these two
                    // branches runs.
                    if (ArchiveState == ArchiveStatus.quick) SendThroughMapi();

                    if (ArchiveState == ArchiveStatus.send)
                    {
                        IsBusy = true;
                        // Send() completes asynchronously, and OnWorkerCompleted clears IsBusy.
                        // The loop keeps the message pump running until then; it runs only when
                        // the send started, since nothing clears IsBusy otherwise.
                        if (SendOverSmtp())
                            PumpMessagesWhileBusy();
                    }
                }
                else
                    AttachmentHelper.WriteLog(".Anulowano wysyłkę wieloadresatową");
            }
            else
            {
                if (ArchiveState == ArchiveStatus.quick)
                    SendThroughMapi();

                if (ArchiveState == ArchiveStatus.send)
                {
                    // With IsSilent, the SMTP send runs here and the pump waits for completion;
                    // without it, the send is left to MainForm.
                    if (IsSilent)
                    {
                        IsBusy = true;
                        if (SendOverSmtp())
                            PumpMessagesWhileBusy();
                    }
                    else
                    {
                        Application.Run(new MainForm());
                    }
                }
            }
            //po procedurze wysyłania

            ClearSettings();
            // Runs after the job key is deleted; this call and DeleteTempFiles use only static
            // fields, not the registry.
            OpenArchiveFolder();

            // Temporary files are removed only when the profile's DeleteTempFiles flag is "1".
            if (DeleteTempFilesAfter) DeleteTempFiles();
        }

        if (CurrentMode == RunMode.single)
        {
            // Single mode only opens SetupForm for the profile named by the first argument.
            Application.Run(new SetupForm());
        }

        if (CurrentMode == RunMode.silent)
        {
            BackgroundTaskRunner runner = new BackgroundTaskRunner();
            bool enableSsl = false;
            // Both silent argument counts include a fifth argument, and only the exact text "1"
            // there turns SSL on.
            if (Environment.GetCommandLineArgs()[5] == "1") enableSsl = true;
            try
            {
                string address;
                
                // The optional sixth argument supplies the address; with only five arguments, the
                // third one is passed again in its place.
                if (Environment.GetCommandLineArgs().Length >= 7)
                {
                    address = Environment.GetCommandLineArgs()[6];
                }
                else
                {
                    address = Environment.GetCommandLineArgs()[3];
                }

                runner.Start(Environment.GetCommandLineArgs()[1],
                         Environment.GetCommandLineArgs()[2],
                         Environment.GetCommandLineArgs()[3],
                         Environment.GetCommandLineArgs()[4],
                         enableSsl, address);
            }
            catch (Exception ex)
            {
                // Any failure from the runner is only logged, so the process still reaches the
                // signal below.
                AttachmentHelper.WriteLog(StringTable.Get(-1526460536) + ex.Message);
            }
            try
            {
                // The signal is tried even after a failure, and its own errors are ignored.
                SignalWaitingProcess();
            }
            catch (Exception)
            {
            }
        }
        
    }

    /// <summary>
    /// The counts include the program path, so lengths 2, 3, 6 and 7 mean one, two, five and six
    /// arguments. For example, one argument gives multiple mode and two give single. In the
    /// non-silent modes the first argument must name an existing registry subkey; otherwise a
    /// message is shown and false is returned.
    /// </summary>
    static bool ValidateArguments()
    {
        if (Environment.GetCommandLineArgs().Length == 2)
        {
            CurrentMode = RunMode.multiple;
        }
        else if (Environment.GetCommandLineArgs().Length == 3)
        {
            CurrentMode = RunMode.single;
        }
        else if (Environment.GetCommandLineArgs().Length == 6)
        {
            CurrentMode = RunMode.silent;
        }
        else if (Environment.GetCommandLineArgs().Length == 7)
        {
            CurrentMode = RunMode.silent;
        }
        else
        {
            // The message includes the full command line, so the rejected arguments are visible.
            MessageBox.Show(".Niepoprawne argumenty uruchomienia PDEmailSender (" + System.Environment.CommandLine , "PD Email Sender" , MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        if (CurrentMode != RunMode.silent)
        {
            RegistrySettings settings = new RegistrySettings();
            settings.SubKeyPath = Environment.GetCommandLineArgs()[1];
            if (settings.SubKeyExists(settings.SubKeyPath) == false)
            {
                MessageBox.Show("Plik XML zawierający profil połączenia " + settings.SubKeyPath, "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Error);
                settings = null;
                return false;
            }
            settings = null;
        }
        return true;
    }

    /// <summary>
    /// In multiple mode the first argument is a job key holding the archive path, the item count
    /// and the profile key. The profile's own subkey is that key plus the second entry of
    /// RegistrySettings.ValueNames. In single mode the first argument itself is the profile key.
    /// </summary>
    public static void LoadConfiguration()
    {
        RegistrySettings settings = new RegistrySettings();

        if (CurrentMode == RunMode.multiple)
        {
            settings.SubKeyPath = Environment.GetCommandLineArgs()[1];
            ArchivePath = settings.GetValue(RegistrySettings.SettingKey.ArchivePath);
            // Convert.ToInt16 throws on text that is not a whole number within the Int16 range.
            ArchiveCount = Convert.ToInt16(settings.GetValue(RegistrySettings.SettingKey.FileCount));

            settings.SubKeyPath = settings.GetValue(RegistrySettings.SettingKey.ProfileKey) + "\\" + RegistrySettings.ValueNames[1];
            // SendMode 0 gives quick and 1 gives send; any other value leaves ArchiveState
            // unchanged.
            if (Convert.ToInt32(settings.GetValue(RegistrySettings.SettingKey.SendMode)) == 0) ArchiveState = ArchiveStatus.quick;
            if (Convert.ToInt32(settings.GetValue(RegistrySettings.SettingKey.SendMode)) == 1) ArchiveState = ArchiveStatus.send;
        }

        if (CurrentMode == RunMode.single)
        {
            settings.SubKeyPath = Environment.GetCommandLineArgs()[1] + "\\" + RegistrySettings.ValueNames[1];
        }

        // A flag counts as set only for the exact text "1"; any other value, including empty,
        // gives false.
        IsSilent = (settings.GetValue(RegistrySettings.SettingKey.Silent) == "1" ? true : false);
        ShowRecipientsDialog = (settings.GetValue(RegistrySettings.SettingKey.ShowRecipients) == "1" ? true : false);

        UseSecureConnection = (settings.GetValue(RegistrySettings.SettingKey.SecureConnection) == "1" ? true : false);
        LocalFolder = settings.GetValue(RegistrySettings.SettingKey.LocalFolder);
        // Forward slashes become backslashes, doubled backslashes are collapsed, and then
        // environment variables are expanded. For example, "%TEMP%//out" becomes "%TEMP%\out" and
        // then the expanded temp folder followed by \out.
        LocalFolder = Environment.ExpandEnvironmentVariables(LocalFolder.Replace("/", "\\").Replace("\\\\", "\\"));

        KeepLocalCopy = (settings.GetValue(RegistrySettings.SettingKey.KeepLocalCopy) == "1" ? true : false);
        TempFolder = settings.GetValue(RegistrySettings.SettingKey.TempFolder);
        TempFolder = Environment.ExpandEnvironmentVariables(TempFolder.Replace("/", "\\").Replace("\\\\", "\\"));

        DeleteLocalFiles = (settings.GetValue(RegistrySettings.SettingKey.DeleteLocalFiles) == "1" ? true : false);
        NotifyOnFinish = (settings.GetValue(RegistrySettings.SettingKey.NotifyOnFinish) == "1" ? true : false);

        DeleteTempFilesAfter = (settings.GetValue(RegistrySettings.SettingKey.DeleteTempFiles) == "1" ? true : false);

        settings = null;
    }

    /// <summary>
    /// Builds the attachments from the job key first, then reads the message fields from the
    /// profile. Silent or recipient-dialog runs use the profile's preset fields. Interactive SMTP
    /// runs reuse the Last values that SendOverSmtp stored after an earlier interactive send.
    /// Interactive MAPI runs start with empty fields.
    /// </summary>
    static void LoadMessageSettings()
    {
        RegistrySettings settings = new RegistrySettings();
        settings.SubKeyPath = Environment.GetCommandLineArgs()[1];
        // Called while settings still points at the job key, because PrepareAttachments reads the
        // item paths and the format there; the path moves to the profile only afterwards.
        PrepareAttachments(settings);

        settings.SubKeyPath = settings.GetValue(RegistrySettings.SettingKey.ProfileKey) + "\\" + RegistrySettings.ValueNames[1];

        if (IsSilent || ShowRecipientsDialog)
        {
            MailFromName = settings.GetValue(RegistrySettings.SettingKey.FromName);
            MailTo = settings.GetValue(RegistrySettings.SettingKey.To);
            MailCc = settings.GetValue(RegistrySettings.SettingKey.Cc);
            MailBcc = settings.GetValue(RegistrySettings.SettingKey.Bcc);
            MailSubject = settings.GetValue(RegistrySettings.SettingKey.Subject);
            MailBody = settings.GetValue(RegistrySettings.SettingKey.Body);
        }
        else
        {
            if (ArchiveState == ArchiveStatus.send)
            {
                MailFromName = settings.GetValue(RegistrySettings.SettingKey.LastFromName);
                MailTo = settings.GetValue(RegistrySettings.SettingKey.LastTo);
                MailCc = settings.GetValue(RegistrySettings.SettingKey.LastCc);
                MailBcc = settings.GetValue(RegistrySettings.SettingKey.LastBcc);
                MailSubject = settings.GetValue(RegistrySettings.SettingKey.LastSubject);
                MailBody = settings.GetValue(RegistrySettings.SettingKey.LastBody);
            }
            else
            {
                MailFromName = String.Empty;
                MailTo = String.Empty;
                MailCc = String.Empty;
                MailBcc = String.Empty;
                MailSubject = String.Empty;
                MailBody = String.Empty;
            }
        }
    }

    /// <summary>
    /// Creates a MAPI session only to ask whether a client answers.
    /// </summary>
    static bool IsOutlookAvailable()
    {
        MapiSession mapi = new MapiSession();
        bool available;

        available = mapi.IsAvailable (); 

        mapi = null;
        return available;
    }

    /// <summary>
    /// Turns the job's indexed items into attachments. With UseSingleArchive, every existing item
    /// (plus extra files for format 37) is compressed into one archive in the system temp folder.
    /// Otherwise each name goes into FileNames with an optional instruction file and companion
    /// file. Missing files are collected as report lines and shown in one dialog at the end,
    /// whether or not IsSilent is set.
    /// </summary>
    static void PrepareAttachments(RegistrySettings settings)
    {
        FileNames.Clear();

        //ustawiemie ścieżki do biblioteki 7zip
        SevenZipCompressor.SetLibraryPath(System.Windows.Forms.Application.StartupPath + @"\7z.dll");

        SevenZipCompressor zip = new SevenZipCompressor();
        zip.ArchiveFormat  = OutArchiveFormat.Zip;


        FormatCode = Convert.ToInt16(settings.GetValue(RegistrySettings.SettingKey.Format));
        // The non-short-circuit | on bools gives the same result as ||. For example, any code
        // other than 37 gives true with 4 items and false with 3.
        UseSingleArchive = (FormatCode == 37 | ArchiveCount > 3);

        string archiveName = String.Empty ;
        string archivePath   = String.Empty;
        MissingFilesReport = String.Empty;
        CompressionErrors = String.Empty;

        // Items are numbered from 1. An ArchiveCount of 0 skips the loop and leaves archiveName
        // and archivePath empty.
        for (int index = 1; index <= ArchiveCount; index++)
        {
            // Selects which item the later GetValue calls read.
            settings.ProfileIndex = index;

            String filePath = settings.GetValue(RegistrySettings.SettingKey.FilePath);
            // The path must contain a backslash and a name of at least four characters, or
            // Substring throws. For example, "C:\out\report.txt" gives SourceFolder "C:\out",
            // lmaskname "report.txt" and lname "report"; the last four characters are cut whatever
            // the extension's length.
            int lastSlash = filePath.LastIndexOf("\\");
            SourceFolder = filePath.Substring(0, lastSlash);

            string lmaskname = filePath.Substring(lastSlash + 1, filePath.Length - (lastSlash + 1));
            string lname = lmaskname.Substring(0, lmaskname.Length - 4);

            string [] aDel = new string [] {};

            if (UseSingleArchive)
            {
                // Tests whether lname ends in an asterisk. With a single item, both branches give
                // lname plus ".7z".
                if (lname.LastIndexOf(@"*") == lname.Length-1)
                {
                    if (ArchiveCount == 1)
                    {
                        archiveName = lname + ".7z";
                    }
                    else
                    {
                        lastSlash = lname.LastIndexOf(@"\");
                        string fld = lname.Substring(lastSlash, lname.Length - lastSlash);
                        archiveName = lname.Substring(0, lastSlash-7) + @"\maska" + fld + ".7z";
                    }
                }
                else
                {
                    if (ArchiveCount == 1)
                    {
                        archiveName = lname + ".7z";
                    }
                    else
                    {
                        archiveName = lname.Substring(0, lname.Length-6) + ".7z";
                    }
                }

                // The archive name is recomputed for each item, so the name and path left after
                // the loop come from the last item.
                archivePath = System.IO.Path.GetTempPath() + archiveName;

                if (zip == null)
                {
                    zip = new SevenZipCompressor();
                    zip.ArchiveFormat = OutArchiveFormat.Zip;
                }

                // The first successful CompressFiles creates the archive. Switching to Append
                // afterwards makes every later call on this compressor add to an archive instead
                // of replacing it. A missing item is logged and reported, and the mode stays as it
                // was.
                if (AttachmentHelper.FileExists(filePath))
                {
                    zip.CompressFiles(archivePath, filePath);
                    zip.CompressionMode = CompressionMode.Append;
                }
                else 
                {
                    AttachmentHelper.WriteLog("Plik \"" + filePath + "\"");
                    CompressionErrors += String.Format("Plik {0} nie istnieje\n", filePath);
                }
            

            // Still inside the single-archive branch, so these extras are gathered only when
            // UseSingleArchive is set, which format 37 always causes.
            if (FormatCode == 37)
             {
                // The extras come from the item's folder and its name without the extension.
                // lname.tok_del is archived and read as a list, lname.tok is archived as a whole
                // directory, and lname.par_del is read as a list. Each listed name adds name.xla
                // and name.d where they exist.
                string delmaskone = lname + ".par_del";
                string delmasktwo = lname + ".tok_del";
                string remdirtwo  = lname + ".tok";
                if (AttachmentHelper.FileExists(SourceFolder + @"\" + delmasktwo))
                    zip.CompressFiles(archivePath, SourceFolder + @"\" + delmasktwo);

                if (AttachmentHelper.DirectoryExists(SourceFolder + @"\" + remdirtwo))
                {
                    // PreserveDirectoryRoot keeps the .tok folder's own name inside the archive.
                    // It is reset so that later calls are unaffected.
                    zip.PreserveDirectoryRoot = true;
                    zip.CompressDirectory(SourceFolder + @"\" + remdirtwo, archivePath);
                    zip.PreserveDirectoryRoot = false;
                }

                if (AttachmentHelper.FileExists(SourceFolder + @"\" + delmaskone))
                {
                    // ParseFileList returns null when the file is missing. That is only safe here
                    // because FileExists() has just checked that the file exists.
                    aDel = ParseFileList(SourceFolder + @"\" + delmaskone);
                    foreach (string del in aDel)
                    {
                        if (AttachmentHelper.FileExists(SourceFolder + @"\" + del + ".xla"))
                            zip.CompressFiles(archivePath, SourceFolder + @"\" + del + ".xla");
                        if (AttachmentHelper.FileExists(SourceFolder + @"\" + del + ".d"))
                            zip.CompressFiles(archivePath, SourceFolder + @"\" + del + ".d");
                    }
                }

                if (AttachmentHelper.FileExists(SourceFolder + @"\" + delmasktwo))
                {
                    aDel = ParseFileList(SourceFolder + @"\" + delmasktwo);
                    foreach (string del in aDel)
                    {
                        if (AttachmentHelper.FileExists(SourceFolder + @"\" + del + ".xla"))
                            zip.CompressFiles(archivePath, SourceFolder + @"\" + del + ".xla");
                        if (AttachmentHelper.FileExists(SourceFolder + @"\" + del + ".d"))
                            zip.CompressFiles(archivePath, SourceFolder + @"\" + del + ".d");
                    }
                }
             }

            }
            else
            {
                //dołączenie instrukcji wdrożenia
                if (FormatCode == 31 || FormatCode == 32 || FormatCode == 33 || FormatCode == 34 || FormatCode == 35)
                {
                    // Only the first item brings the instruction file, so it appears once in
                    // FileNames; its existence is checked in the first item's folder.
                    if (index == 1)
                    {
                        string lwz = settings.GetValue(RegistrySettings.SettingKey.InstructionFile);
                        int instructionSlash = lwz.LastIndexOf("\\");
                        // Keeps only the file name. For example, "C:\docs\setup.pdf" gives
                        // "setup.pdf". With no backslash, LastIndexOf gives -1 and the whole
                        // string stays; an empty setting stays empty and is skipped.
                        lwz = lwz.Substring (instructionSlash+1, lwz.Length-1-instructionSlash);
                        if (lwz != String.Empty)
                        {
                            if (AttachmentHelper.FileExists(SourceFolder + @"\" + lwz))
                                FileNames.Add(lwz);
                            else
                                MissingFilesReport += String.Format("Plik {0} nie istnieje\n", SourceFolder + @"\" + lwz);
                        }
                    }
                }

                //dodanie załacznika
                FileNames.Add(lmaskname);
                // The name was added before this check, so a missing attachment still stays in
                // FileNames and is only reported.
                if (!AttachmentHelper.FileExists(filePath)) MissingFilesReport += String.Format("Plik {0} nie istnieje\n", filePath);

                //jeżeli jest zdefiniowana maska do usunięcia na serwerze docelowym to taki plik też ląduje w mailu
                String delmask = String.Empty;
                // Formats 26 to 29 each add a companion file named lname plus its own extension,
                // looked up in the item's folder; other formats add none.
                if (FormatCode == 26)
                    delmask = lname + ".del";
                if (FormatCode == 27)
                    delmask = lname + ".delx";
                if (FormatCode == 28)
                    delmask = lname + ".t2del";
                if (FormatCode == 29)
                    delmask = lname + ".t2delx";

                if (delmask != String.Empty)
                {
                    if (AttachmentHelper.FileExists(SourceFolder + @"\" + delmask))
                        FileNames.Add(delmask);
                    else
                        MissingFilesReport += String.Format("Plik {0} nie istnieje\n", SourceFolder + @"\" + delmask);
                }
            }
        } // dla wszystkich elementów

        // In the archive case FileNames holds just the archive name. With no items it holds an
        // empty string, which both send methods skip.
        if (UseSingleArchive)
        {
            ArchiveFileName = archiveName;
            ArchiveFullPath = archivePath;
            FileNames.Add(archiveName);

            if (CompressionErrors != String.Empty)
                MessageBox.Show("Nie można utworzyć archiwum 7-zip z powodu braku plików:\n" + CompressionErrors, "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        else
        {
            if (MissingFilesReport != String.Empty)
                MessageBox.Show("Nie można dodać załączniki z powodu braku plików:\n" + MissingFilesReport , "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        zip = null ;
    }

    /// <summary>
    /// Validates the recipients, builds an SmtpMailSender from the profile, attaches the files,
    /// stores the entered fields for the next interactive run and starts the send. A false return
    /// means nothing was started, so the caller must not wait; true means OnWorkerCompleted will
    /// run later.
    /// </summary>
    public static bool SendOverSmtp()
    {
        // Each list is checked on its own, and any failure returns false before the SMTP settings
        // are read.
        if (!AttachmentHelper.IsValidEmailList (MailTo, false, false)) return false;
        if (!AttachmentHelper.IsValidEmailList (MailCc, false, false)) return false;
        if (!AttachmentHelper.IsValidEmailList (MailBcc, false, false)) return false;

        // Empty lists pass the checks above, so this catches a message with no recipient at all.
        if (MailTo.Length == 0 && MailCc.Length == 0 && MailBcc.Length == 0)
        {
            MessageBox.Show("Nie można uruchomić wysyłki z powodu braku adresatów." , "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return false;
        }

        if (IsSmtpConfigured(true) == false)
        {
            return false;
        }
        RegistrySettings settings = new RegistrySettings();
        settings.SubKeyPath = Environment.GetCommandLineArgs()[1];
        settings.SubKeyPath = settings.GetValue(RegistrySettings.SettingKey.ProfileKey) + "\\" + RegistrySettings.ValueNames[1];

        MailSender = new SmtpMailSender();
        // The completion handler is attached before Send so the outcome reaches OnWorkerCompleted.
        MailSender.AddSentHandler(OnWorkerCompleted);

        MailSender.Host = settings.GetValue(RegistrySettings.SettingKey.SmtpHost);
        MailSender.Port = Convert.ToInt32(settings.GetValue(RegistrySettings.SettingKey.SmtpPort));
        MailSender.ReplyTo = settings.GetValue(RegistrySettings.SettingKey.SmtpAddress);
        MailSender.Username = settings.GetValue(RegistrySettings.SettingKey.SmtpUser);

        string password = settings.GetValue(RegistrySettings.SettingKey.SmtpPassword);
        // The stored password passes through two steps in this order: UnprotectPassword first,
        // then DecodePassword.
        password = AttachmentHelper.UnprotectPassword (password);
        MailSender.Password = AttachmentHelper.DecodePassword(password);
        MailSender.EnableSsl = (settings.GetValue(RegistrySettings.SettingKey.SmtpSsl) == "1" ? true : false);

        // The sender address is the profile's SMTP address, the same as ReplyTo; only the display
        // name comes from the message fields.
        MailSender.FromAddress = MailSender.ReplyTo;
        MailSender.FromName = MailFromName;
        MailSender.Priority = MailPriority;

        // List numbers 0, 1 and 2 select To, Cc and Bcc.
        AddSmtpRecipients(ref MailSender, 0, MailTo);
        AddSmtpRecipients(ref MailSender, 1, MailCc);
        AddSmtpRecipients(ref MailSender, 2, MailBcc);

        string missingFiles = String.Empty;
        // Archive runs attach only ArchiveFullPath and reuse CompressionErrors as the missing
        // list. Otherwise each non-empty name is joined to SourceFolder, and a failed
        // AddAttachment adds a report line and logs the sender's error.
        if (UseSingleArchive)
        {
            if (ArchiveFullPath != String.Empty )
            {
                if (MailSender.AddAttachment(ArchiveFullPath) == false) AttachmentHelper.WriteLog(MailSender.ErrorMessage);
            }
            missingFiles = CompressionErrors;
        }
        else
        {
            foreach (string fileName in FileNames)
            {
                string filePath = SourceFolder + @"\" + fileName;
                if (fileName != String.Empty)
                {
                    if (MailSender.AddAttachment(filePath) == false)
                    {
                        missingFiles += String.Format("Plik {0} nie istnieje\n", fileName);
                        AttachmentHelper.WriteLog(MailSender.ErrorMessage);
                    }
                }

            }
        }
        // Wraps the missing list for the body. For example, "Plik a.txt nie istnieje\n" becomes
        // ";\nPlik a.txt nie istnieje\n\n".
        if (missingFiles != String.Empty)
            missingFiles = String.Format(";{0}{1}{0}", "\n", missingFiles, "\n");

        MailSender.Subject = MailSubject;
        MailSender.Body = MailBody + missingFiles;

        // Stores the fields for LoadMessageSettings to use in later interactive SMTP runs; the
        // body is saved without the missing-file list.
        if (!IsSilent)
        {
            settings.SetValue(RegistrySettings.SettingKey.LastFromName, MailFromName);
            settings.SetValue(RegistrySettings.SettingKey.LastTo, MailTo);
            settings.SetValue(RegistrySettings.SettingKey.LastCc, MailCc);
            settings.SetValue(RegistrySettings.SettingKey.LastBcc, MailBcc);
            settings.SetValue(RegistrySettings.SettingKey.LastSubject, MailSubject);
            settings.SetValue(RegistrySettings.SettingKey.LastBody, MailBody);
        }

        settings = null;

        #region PDEmailSender
        // A false result means the send could not start. Failures after a successful start arrive
        // in OnWorkerCompleted instead.
        if (MailSender.Send() == false)
        {
            string message = String.Format("Wysyłanie nie powiodło się: {0}", MailSender.ErrorMessage);
            string logMessage = String.Format("Nie można wysłać wiadomości z powodu: {0} --- {1}", MailSender.ErrorMessage, BuildCompletionSummary());
            AttachmentHelper.WriteLog(logMessage);
            AttachmentHelper.WriteLog(".Anulowano wysyłkę. Wysyłanie nie powiodło się: " + MailSender.ErrorMessage);

            if (IsSilent == false) MessageBox.Show(message, "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return false;
        }
        return true;
        #endregion
    }

    /// <summary>
    /// Only the presence of an SMTP host counts as configured. The warning appears only when
    /// showMessage is true and neither IsSilent nor ShowRecipientsDialog is set; after SetupForm,
    /// Main passes false.
    /// </summary>
    public static bool IsSmtpConfigured(bool showMessage)
    {
        //sprawdzenie ustawień serwera pocztowego w profilu

        RegistrySettings settings = new RegistrySettings();
        settings.SubKeyPath = Environment.GetCommandLineArgs()[1];
        settings.SubKeyPath = settings.GetValue(RegistrySettings.SettingKey.ProfileKey) + "\\" + RegistrySettings.ValueNames[1];

        if (settings.GetValue(RegistrySettings.SettingKey.SmtpHost) == string.Empty)
        {
            if (!IsSilent)
            {
                if (showMessage && !ShowRecipientsDialog)
                {
                    MessageBox.Show("W profilu połączeniowym nie jest ustawiony adres serwera pocztowego wykorzystywany do bezpośredniej wysyłki wiadomości.", "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            settings = null;
            return false;
        }
        else
        {
            settings = null;
            return true;
        }
    }

    /// <summary>
    /// Completion handler for SmtpMailSender. It sets WorkSucceeded, logs the outcome with the
    /// recipients and the attachment summary, may show a dialog, and finally clears IsBusy.
    /// </summary>
    public static void OnWorkerCompleted(object sender, MailSentEventArgs e)
    {
        string summary = BuildCompletionSummary();
        String message, logMessage;
        bool cancelled = e.GetCompletedArgs().Cancelled;
        WorkSucceeded = (e.GetCompletedArgs().Error == null) && !cancelled;


        if (cancelled)
        {
            message = "Anulowano wysłanie wiadomości";
            logMessage = ".Anulowano wysyłkę. " + message;
            AttachmentHelper.WriteLog(".Anulowano wysyłkę wieloadresatową");
        }
        else
        {
            if (WorkSucceeded)
            {
                // A successful send with no attachment on disk is logged as cancelled, with a
                // no-files message.
                if (summary == string.Empty)
                {
                    message = "Nie załączono żadnych plików";
                    logMessage = ".Anulowano wysyłkę. " + message;
                }
                else
                {
                    message = "Przetwarzanie zakończone";
                    logMessage = string.Format("Wysłano wiadomość do {0} wraz z załącznikami: {1}", e.GetAllRecipients(), summary);
                }
                AttachmentHelper.WriteLog(".Prawidłowo zakończono wysyłkę wieloadresatową");
            }
            else
            {
                string lerror = e.GetCompletedArgs().Error.Message;
                // Cuts the error text at the first "--->" unless the text starts with it. For
                // example, "Failure sending mail. ---> details" becomes "Failure sending mail. ".
                int lpos = lerror.IndexOf("--->");
                if (lpos > 0)
                    lerror = lerror.Substring(0 , lpos);

                message = String.Format("Wysyłanie nie powiodło się: {0}", lerror);
                logMessage = string.Format("Nie można dostarczyć wiadomości do {0} wraz z załącznikami: {1} z powodu: {2}", e.GetAllRecipients(), summary, lerror);
                AttachmentHelper.WriteLog(".Anulowano wysyłkę. Wysyłanie nie powiodło się: " + lerror);
            }
        }
        AttachmentHelper.WriteLog(logMessage);

        if (IsSilent == false)
        {
            // Non-silent runs always get a dialog, except that recipient-dialog runs see one only
            // on an error; a cancelled send there shows nothing.
            if ((ShowRecipientsDialog == false) || (ShowRecipientsDialog == true && e.GetCompletedArgs().Error != null) )
                MessageBox.Show(message, "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        // Cleared last, so the waiting loop ends only after the logging is done.
        IsBusy = false;
    }

    /// <summary>
    /// Calls DoEvents at least once and keeps calling it until IsBusy is false; in this class only
    /// OnWorkerCompleted clears it.
    /// </summary>
    public static void PumpMessagesWhileBusy()
    {
        do
        {
            Application.DoEvents();
        }
        while (IsBusy);
    }

    /// <summary>
    /// Lists the attachments that exist on disk at the time of the call, each in double quotes. For
    /// example, FileNames "a.txt" and "b.del", both present, give "a.txt", "b.del" with the
    /// trailing ", " removed. The archive case names only ArchiveFileName. An empty result means no
    /// attached file exists.
    /// </summary>
    public static string BuildCompletionSummary()
    {
        string summary = string.Empty;
        if (UseSingleArchive)
        {
            if (ArchiveFullPath != string.Empty && AttachmentHelper.FileExists(ArchiveFullPath))
            {
                summary += "\"" + ArchiveFileName + "\"";
            }
        }
        else
        {
            foreach (string fileName in FileNames)
            {
                if (fileName != String.Empty && AttachmentHelper.FileExists(SourceFolder + @"\" + fileName) ) 
                    summary += "\"" + fileName + "\", ";
            }
            if (summary != String.Empty)
                summary = summary.Substring(0, summary.Length - 2);
        }

        return summary;
    }

    /// <summary>
    /// Pobranie listy plików z pliku
    /// </summary>
    /// <param name="path"> pełna ścieżka do pliku </param>
    /// <returns></returns>
    public static string[] ParseFileList(string path)
    {
        // Callers must handle null. A missing file gives null, while an existing file with no
        // matching line gives an empty array.
        if (!(AttachmentHelper.FileExists(path))) return null;

        //pobranie oryginalnych nazw plików do usunięcia
        System.Collections.ArrayList lstlist = new System.Collections.ArrayList();
        // The true flag lets the reader detect the encoding from a byte order mark.
        using (StreamReader lsr = new StreamReader(path, true))
        {
            string list;
            while ((list = lsr.ReadLine()) != null)
            {
                int lstpos = list.IndexOf("del:");
                if (lstpos != -1)
                {
                    // Keeps the text that starts 14 characters after "del:" and drops the last 2
                    // characters of the line. A line shorter than that makes Substring throw, and
                    // nothing here catches it; the reader is still closed.
                    string file = list.Substring(lstpos + 14, list.Length - (lstpos + 14 + 2));
                    // Duplicates are dropped with a case-sensitive comparison, keeping the order
                    // in which names were first seen.
                    if (!(lstlist.Contains(file)))
                        lstlist.Add(file);
                }
            }
            lsr.Close();
        }

        return (string[])lstlist.ToArray(typeof(string));
    }

    /// <summary>
    /// Deletes the registry subkey named by the first argument. In multiple mode that is the job
    /// key, so the job cannot be read again afterwards.
    /// </summary>
    public static void ClearSettings()
    {
        RegistrySettings settings = new RegistrySettings();
        string jobKey = Environment.GetCommandLineArgs()[1];
        settings.DeleteSubKey(jobKey);
        settings = null;
    }

    public static void OpenArchiveFolder()
    {
        // PrepareAttachments sets ArchiveFullPath only when UseSingleArchive is true.
        AttachmentHelper.OpenContainingFolder (ArchiveFullPath);
    }

    /// <summary>
    /// uusunięcie plików z dysku lokalnego po wysyłce
    /// </summary>
    public static void DeleteTempFiles()
    {
        // Each deletion is tried on its own and a failure is only logged, so one locked file does
        // not stop the rest.
        try
        {
            // ArchivePath comes from the job key, not from PrepareAttachments.
            if (File.Exists(ArchivePath))
            {
                File.Delete(ArchivePath);
            }
        }
        catch (Exception ex)
        {
            AttachmentHelper.WriteLog("Nie można usunąć pliku " + ArchivePath + " z powodu " + ex.Message);
        }

        //załączniki
        foreach (string fileName in FileNames)
        {
            try
            {
                // Names are joined to SourceFolder, the folder of the last item processed.
                File.Delete(SourceFolder + @"\" + fileName);
            }
            catch (Exception ex)
            {
                AttachmentHelper.WriteLog("Nie można usunąć pliku " + fileName + " z powodu " + ex.Message);
            }
        }

    }

    /// <summary>
    /// Builds a MAPI message with the same recipients and attachments as the SMTP path, without
    /// checking that the attachment files exist, then sends it and logs the result code, where 0
    /// means success. Only archive runs append a missing-file list to the body.
    /// </summary>
    public static void SendThroughMapi()
    {
        MapiSession mapi = new MapiSession();

        AddMapiRecipients (ref mapi, 0, MailTo);
        AddMapiRecipients (ref mapi, 1, MailCc);
        AddMapiRecipients (ref mapi, 2, MailBcc);

        string missingFiles = String.Empty;
        if (UseSingleArchive)
        {
            // An empty ArchiveFullPath, as when there were no items, attaches nothing.
            if (ArchiveFullPath != String.Empty) 
                mapi.AddAttachment(ArchiveFullPath);
            missingFiles = CompressionErrors;
        }
        else
        {
            foreach (string lfile in FileNames)
            {
                string lpath = SourceFolder + @"\" + lfile;
                if (lfile != String.Empty) 
                    mapi.AddAttachment(lpath);
            }
        }

        if (missingFiles != String.Empty)
            missingFiles = String.Format(";{0}{1}{0}", "\n", missingFiles, "\n");

        int loutcode;
        // Silent and recipient-preset runs send without the mail program's window.
        if (IsSilent || ShowRecipientsDialog)
            loutcode = mapi.SendMailSilently (MailSubject, MailBody + missingFiles);
        else
            loutcode = mapi.SendMailWithDialog(MailSubject, MailBody + missingFiles);

        string summary = BuildCompletionSummary();

        string message, logMessage;
        if (loutcode == 0)
        {
            AttachmentHelper.WriteLog(".Prawidłowo zakończono wysyłkę wieloadresatową");
            if (summary == string.Empty)
            {
                message = "Nie załączono żadnych plików";
                logMessage = ".Anulowano wysyłkę. " + message;
            }
            else
            {
                message = "Wiadomość została przygotowana";
                // A MailSentEventArgs with no completion data is built only to format the
                // recipients the same way as the SMTP log.
                logMessage = string.Format("Wiadomość została przygotowana do wysłania do {0} wraz z załącznikami: {1}", new MailSentEventArgs(null, MailTo, MailCc, MailBcc).GetAllRecipients(), summary);
            }
        }
        else
        {
            message = String.Format("Nie można przygotować wiadomości do wysłania z powodu: {0}", mapi.GetLastErrorText());
            logMessage = String.Format("Nie można przygotować wiadomosci do wysłania: {0} --- {1}", message, summary);
            AttachmentHelper.WriteLog (".Anulowano wysyłkę. Wysyłanie nie powiodło się: " + mapi.GetLastErrorText());
        }
        AttachmentHelper.WriteLog(logMessage);

        mapi = null;
    }

    /// <summary>
    /// Splits on ";", trims each entry and skips blank ones. For example, "alice; ;bob;" adds
    /// "alice" and "bob". A list number other than 0, 1 or 2 adds nothing.
    /// </summary>
    public static void AddMapiRecipients (ref MapiSession mapi, int list, string addresses)
    {
        string[] entries;
        int i;

        // An empty list splits into one empty entry, so nothing is added.
        entries = addresses.Split (new string[]{";"}, StringSplitOptions.None);
        for (i = 0; i < entries.Length; i++)
        {
            if (entries[i].Trim().Length != 0)
            {
               if (list == 0)
               {
                   mapi.AddTo (entries[i].Trim ());
               }
               if (list == 1)
               {
                   mapi.AddCc (entries[i].Trim ());
               }
               if (list == 2)
               {
                   mapi.AddBcc (entries[i].Trim ());
               }
            }
        }
    }

    /// <summary>
    /// The same splitting and list selection as AddMapiRecipients, but applied to the SMTP
    /// sender.
    /// </summary>
    public static void AddSmtpRecipients(ref SmtpMailSender sender, int list, string addresses)
    {
        string[] entries;
        int i;

        entries = addresses.Split(new string[] { ";" }, StringSplitOptions.None);
        for (i = 0; i < entries.Length; i++)
        {
            if (entries[i].Trim().Length != 0)
            {
                if (list == 0)
                {
                    sender.AddTo(entries[i].Trim());
                }
                if (list == 1)
                {
                    sender.AddCc(entries[i].Trim());
                }
                if (list == 2)
                {
                    sender.AddBcc(entries[i].Trim());
                }
            }
        }
    }

    /// <summary>
    /// Only single and silent runs signal. The named event "PDESStarted" is opened and set so that
    /// a process waiting on it can proceed; when no such event exists, OpenExisting throws and the
    /// error is ignored.
    /// </summary>
    public static void SignalWaitingProcess()
    {
        if (CurrentMode == RunMode.single  || CurrentMode == RunMode.silent)
        {
            try
            {
                EventWaitHandle msOneAtTime = EventWaitHandle.OpenExisting("PDESStarted");
                msOneAtTime.Set();
                msOneAtTime.Close();
            }
            catch
            {
            }
        }
    }

}

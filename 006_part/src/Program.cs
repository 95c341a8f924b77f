using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using SevenZip;

using System.Collections;


/// <summary>
/// Entry point and shared state for one run. The stored profile key is always the first
/// command-line argument, and the other static methods read it again.
/// </summary>
internal static class Program
{
    public static RunMode CurrentMode;
    public enum RunMode
    {
        single = 0,
        multiple = 1,
        silent = 2
    };

    public static ArchiveStatus ArchiveState;
    public enum ArchiveStatus
    {
        quick = 0,
        send = 1
    };

    public static bool UseSecureConnection ;
    public static string LocalFolder ;
    public static bool KeepLocalCopy ;
    public static string TempFolder ;
    public static bool IsSilent ;
    public static bool ShowSettingsDialog ;
    public static bool IsBusy ;
    public static bool WorkSucceeded ;
    public static bool DeleteLocalFiles ;
    public static bool NotifyOnFinish ;
    public static bool DeleteTempFilesAfter ;
    public static string ArchivePath ;
    public static int ArchiveCount ;
    public static int FormatCode ;
    public static string SourceFolder ;
    public static bool UseSingleArchive ;

    public static List<string> FileNames = new List<string>();

    public static string ArchiveFileName ;
    public static string ArchiveFullPath ;
    public static string MissingFilesReport ;
    public static string CompressionErrors ;

    //variables for send
    public static SmtpMailSender Transfer;
    public static int TransferOption;

    public static string RemoteBase ;
    public static string Hosts ;
    public static string Users ;
    public static string Passwords ;
    public static string RemoteFolder ;
    public static string ResultPrefix ;

    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // On bad arguments the waiting process is still signalled, so it does not block before
        // this process exits.
        if (!ValidateArguments())
        {
            SignalWaitingProcess();
            Environment.Exit(1);
        }

        // Silent mode takes everything from the command line and never reads the stored profile.
        if (CurrentMode != RunMode.silent)
            LoadConfiguration();

        if (CurrentMode == RunMode.multiple)
        {
            // When Outlook cannot be used, quick mode falls back to sending directly over SMTP.
            if (ArchiveState == ArchiveStatus.quick && IsOutlookAvailable() == false)
            {
                ArchiveState = ArchiveStatus.send;
                // Silent or recipient-preset runs cannot ask the user a question, so they only log
                // and stop when SMTP is not configured.
                if (IsSilent || ShowSettingsDialog)
                {
                    AttachmentHelper.WriteLog("Outlook is not available, PDEmailSender will send emails using the SMTP server configured in the profile");
                    if (IsUploadConfigured(true) == false)
                    {
                        AttachmentHelper.WriteLog("Profile does not include SMTP server settings, działanie PDEmailSender przerwane");
                        ClearSettings();
                        Environment.Exit(0);
                    }
                }
                else
                {
                    bool by = false;
                    string @as = "Microsoft Outlook is not available, PDEmailSender could send emails using the SMTP server configured in the profile.\nDo you wish to continue?";

                    // Repeats until SMTP is configured or the user answers No. After the setup
                    // form closes, the question asks whether to show the SMTP settings again.
                    while (by == false)
                    {
                        DialogResult @do = MessageBox.Show(@as, "PD Email Sender", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (@do == DialogResult.Yes)
                        {
                            if (IsUploadConfigured(true) == true)
                                by = true;
                            else
                            {
                                SetupForm ltmp = new SetupForm();
                                Application.Run(ltmp);
                                // Passing false suppresses the missing-server message box, because
                                // the user has just seen the settings form.
                                if (IsUploadConfigured(false) == true)
                                    by = true;

                                @as = "SMTP server is not configured, PDEmailSender cannot continue sending.\nDo you want to display SMTP configuration window?";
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

            LoadMessageSettings();

            if (ShowSettingsDialog)
            {
                LogonForm ftmp = new LogonForm();
                ftmp.Server  = Hosts;
                ftmp.Username  = Users;
                ftmp.Password = Passwords;

                Application.Run(ftmp);
                if (ftmp.DialogResult == DialogResult.OK)
                {
                    Hosts = ftmp.Server ;
                    Users = ftmp.Username ;
                    Passwords = ftmp.Password;

                    if (ArchiveState == ArchiveStatus.quick) ReportArchiveResult();

                    if (ArchiveState == ArchiveStatus.send)
                    {
                        IsBusy = true;
                        // Send() completes asynchronously, and OnWorkerCompleted clears IsBusy.
                        // The loop keeps the message pump running until then; it runs only when
                        // the send started, since nothing clears IsBusy otherwise.
                        if (UploadArchives())
                            PumpMessagesWhileBusy();
                    }
                }
                else
                    AttachmentHelper.WriteLog(".Anulowano wysyłkę wieloadresatową");
            }
            else
            {
                if (ArchiveState == ArchiveStatus.quick)
                    ReportArchiveResult();

                if (ArchiveState == ArchiveStatus.send)
                {
                    if (IsSilent)
                    {
                        IsBusy = true;
                        if (UploadArchives())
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
            OpenArchiveFolder();

            if (DeleteTempFilesAfter) DeleteTempFiles();
        }

        if (CurrentMode == RunMode.single)
        {
            Application.Run(new SetupForm());
        }

        if (CurrentMode == RunMode.silent)
        {
            BackgroundTaskRunner lrtmp = new BackgroundTaskRunner();
            bool by = false;
            // Silent mode expects at least 6 arguments; argument index 5 equal to "1" enables the
            // flag. An optional seventh argument replaces argument 3 as the last value passed to
            // Start.
            if (Environment.GetCommandLineArgs()[5] == "1") by = true;
            try
            {
                string @as;
                
                if (Environment.GetCommandLineArgs().Length >= 7)
                {
                    @as = Environment.GetCommandLineArgs()[6];
                }
                else
                {
                    @as = Environment.GetCommandLineArgs()[3];
                }

                lrtmp.Start(Environment.GetCommandLineArgs()[1],
                         Environment.GetCommandLineArgs()[2],
                         Environment.GetCommandLineArgs()[3],
                         Environment.GetCommandLineArgs()[4],
                         by, @as);
            }
            catch (Exception ex)
            {
                AttachmentHelper.WriteLog(StringTable.Get(-1526460536) + ex.Message);
            }
            try
            {
                SignalWaitingProcess();
            }
            catch (Exception)
            {
            }
        }
        
    }

    static bool ValidateArguments()
    {
        // The argument count alone selects the mode. The count includes the program path, so 2
        // means one user argument.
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
            MessageBox.Show(".Niepoprawne argumenty uruchomienia PDEmailSender (" + System.Environment.CommandLine , "PD Email Sender" , MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        // In every mode except silent, the profile key named by the first argument must exist
        // before anything else runs.
        if (CurrentMode != RunMode.silent)
        {
            RegistrySettings lmtmp = new RegistrySettings();
            lmtmp.SubKeyPath = Environment.GetCommandLineArgs()[1];
            if (lmtmp.SubKeyExists(lmtmp.SubKeyPath) == false)
            {
                MessageBox.Show("Plik XML zawierający profil połączenia " + lmtmp.SubKeyPath, "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lmtmp = null;
                return false;
            }
            lmtmp = null;
        }
        return true;
    }

    public static void LoadConfiguration()
    {
        RegistrySettings lmtmp = new RegistrySettings();

        if (CurrentMode == RunMode.multiple)
        {
            lmtmp.SubKeyPath = Environment.GetCommandLineArgs()[1];
            ArchivePath = lmtmp.GetValue(RegistrySettings.SettingKey.ArchivePath);
            // Convert.ToInt16 throws on an empty or non-numeric value, and on values outside the
            // Int16 range.
            ArchiveCount = Convert.ToInt16(lmtmp.GetValue(RegistrySettings.SettingKey.FileCount));

            // Send options are read from a subkey of the referenced profile, not from the job key
            // itself.
            lmtmp.SubKeyPath = lmtmp.GetValue(RegistrySettings.SettingKey.ProfileKey) + "\\" + RegistrySettings.ValueNames[1];
            if (Convert.ToInt32(lmtmp.GetValue(RegistrySettings.SettingKey.SendMode)) == 0) ArchiveState = ArchiveStatus.quick;
            if (Convert.ToInt32(lmtmp.GetValue(RegistrySettings.SettingKey.SendMode)) == 1) ArchiveState = ArchiveStatus.send;
        }

        if (CurrentMode == RunMode.single)
        {
            lmtmp.SubKeyPath = Environment.GetCommandLineArgs()[1] + "\\" + RegistrySettings.ValueNames[1];
        }

        IsSilent = (lmtmp.GetValue(RegistrySettings.SettingKey.Silent) == "1" ? true : false);
        ShowSettingsDialog = (lmtmp.GetValue(RegistrySettings.SettingKey.ShowRecipients) == "1" ? true : false);

        UseSecureConnection = (lmtmp.GetValue(RegistrySettings.SettingKey.SecureConnection) == "1" ? true : false);
        LocalFolder = lmtmp.GetValue(RegistrySettings.SettingKey.LocalFolder);
        // Forward slashes are normalised and doubled backslashes collapsed before environment
        // variables such as %TEMP% are expanded.
        LocalFolder = Environment.ExpandEnvironmentVariables(LocalFolder.Replace("/", "\\").Replace("\\\\", "\\"));

        KeepLocalCopy = (lmtmp.GetValue(RegistrySettings.SettingKey.KeepLocalCopy) == "1" ? true : false);
        TempFolder = lmtmp.GetValue(RegistrySettings.SettingKey.TempFolder);
        TempFolder = Environment.ExpandEnvironmentVariables(TempFolder.Replace("/", "\\").Replace("\\\\", "\\"));

        DeleteLocalFiles = (lmtmp.GetValue(RegistrySettings.SettingKey.DeleteLocalFiles) == "1" ? true : false);
        NotifyOnFinish = (lmtmp.GetValue(RegistrySettings.SettingKey.NotifyOnFinish) == "1" ? true : false);

        DeleteTempFilesAfter = (lmtmp.GetValue(RegistrySettings.SettingKey.DeleteTempFiles) == "1" ? true : false);

        lmtmp = null;
    }

    /// <summary>
    /// Fills the attachment list first, then the sender, recipients, subject and body.
    /// Recipient-preset and silent runs use the profile values; interactive send mode reuses the
    /// last values entered; quick mode starts empty.
    /// </summary>
    static void LoadMessageSettings()
    {
        RegistrySettings lmtmp = new RegistrySettings();
        lmtmp.SubKeyPath = Environment.GetCommandLineArgs()[1];
        PrepareAttachments(lmtmp);

        lmtmp.SubKeyPath = lmtmp.GetValue(RegistrySettings.SettingKey.ProfileKey) + "\\" + RegistrySettings.ValueNames[1];

        if (IsSilent || ShowSettingsDialog)
        {
            RemoteBase = lmtmp.GetValue(RegistrySettings.SettingKey.FromName);
            Hosts = lmtmp.GetValue(RegistrySettings.SettingKey.To);
            Users = lmtmp.GetValue(RegistrySettings.SettingKey.Cc);
            Passwords = lmtmp.GetValue(RegistrySettings.SettingKey.Bcc);
            RemoteFolder = lmtmp.GetValue(RegistrySettings.SettingKey.Subject);
            ResultPrefix = lmtmp.GetValue(RegistrySettings.SettingKey.Body);
        }
        else
        {
            if (ArchiveState == ArchiveStatus.send)
            {
                RemoteBase = lmtmp.GetValue(RegistrySettings.SettingKey.LastFromName);
                Hosts = lmtmp.GetValue(RegistrySettings.SettingKey.LastTo);
                Users = lmtmp.GetValue(RegistrySettings.SettingKey.LastCc);
                Passwords = lmtmp.GetValue(RegistrySettings.SettingKey.LastBcc);
                RemoteFolder = lmtmp.GetValue(RegistrySettings.SettingKey.LastSubject);
                ResultPrefix = lmtmp.GetValue(RegistrySettings.SettingKey.LastBody);
            }
            else
            {
                RemoteBase = String.Empty;
                Hosts = String.Empty;
                Users = String.Empty;
                Passwords = String.Empty;
                RemoteFolder = String.Empty;
                ResultPrefix = String.Empty;
            }
        }
    }

    static bool IsOutlookAvailable()
    {
        MapiSession lotmp = new MapiSession();
        bool by;

        by = lotmp.IsAvailable (); 

        lotmp = null;
        return by;
    }

    static void PrepareAttachments(RegistrySettings @do)
    {
        // Clears the list, so a repeated call does not add the same attachments twice.
        FileNames.Clear();

        //ustawiemie ścieżki do biblioteki 7zip
        SevenZipCompressor.SetLibraryPath(System.Windows.Forms.Application.StartupPath + @"\7z.dll");

        SevenZipCompressor zip = new SevenZipCompressor();
        zip.ArchiveFormat  = OutArchiveFormat.Zip;


        FormatCode = Convert.ToInt16(@do.GetValue(RegistrySettings.SettingKey.Format));
        // FormatCode 37, or more than 3 files, packs every file into one archive instead of
        // attaching them separately. The value is fixed before the loop and used for every item.
        UseSingleArchive = (FormatCode == 37 | ArchiveCount > 3);

        string ltmp = String.Empty ;
        string by   = String.Empty;
        MissingFilesReport = String.Empty;
        CompressionErrors = String.Empty;

        for (int @as = 1; @as <= ArchiveCount; @as++)
        {
            @do.ProfileIndex = @as;

            String @in = @do.GetValue(RegistrySettings.SettingKey.FilePath);
            int by2 = @in.LastIndexOf("\\");
            // Assumes the stored path contains a backslash. Without one, LastIndexOf returns -1
            // and Substring throws.
            SourceFolder = @in.Substring(0, by2);

            string lmaskname = @in.Substring(by2 + 1, @in.Length - (by2 + 1));
            // Drops the last 4 characters, which assumes a three-letter extension such as ".xml".
            // A shorter name makes Substring throw.
            string lname = lmaskname.Substring(0, lmaskname.Length - 4);

            string [] aDel = new string [] {};

            if (UseSingleArchive)
            {
                // A name that ends in "*" is a mask. With several files the archive is named after
                // the part before the last backslash, cut by 7 characters, plus "\maska" and the
                // last folder segment.
                if (lname.LastIndexOf(@"*") == lname.Length-1)
                {
                    if (ArchiveCount == 1)
                    {
                        ltmp = lname + ".7z";
                    }
                    else
                    {
                        by2 = lname.LastIndexOf(@"\");
                        string fld = lname.Substring(by2, lname.Length - by2);
                        ltmp = lname.Substring(0, by2-7) + @"\maska" + fld + ".7z";
                    }
                }
                else
                {
                    if (ArchiveCount == 1)
                    {
                        ltmp = lname + ".7z";
                    }
                    else
                    {
                        // With several files the last 6 characters of the name are cut off, so
                        // every item maps to the same archive name. Example: "report_000001" gives
                        // "report.7z".
                        ltmp = lname.Substring(0, lname.Length-6) + ".7z";
                    }
                }

                by = System.IO.Path.GetTempPath() + ltmp;

                if (zip == null)
                {
                    zip = new SevenZipCompressor();
                    zip.ArchiveFormat = OutArchiveFormat.Zip;
                }

                if (AttachmentHelper.FileExists(@in))
                {
                    zip.CompressFiles(by, @in);
                    // The first CompressFiles call creates the archive, and later calls are
                    // appended to it. Because of that, a missing first file does not stop the
                    // following files from being archived.
                    zip.CompressionMode = CompressionMode.Append;
                }
                else 
                {
                    AttachmentHelper.WriteLog("Plik \"" + @in + "\"");
                    CompressionErrors += String.Format("Plik {0} nie istnieje\n", @in);
                }
            

            if (FormatCode == 37)
             {
                string @delmaskone = lname + ".par_del";
                string @delmasktwo = lname + ".tok_del";
                string @remdirtwo  = lname + ".tok";
                if (AttachmentHelper.FileExists(SourceFolder + @"\" + @delmasktwo))
                    zip.CompressFiles(by, SourceFolder + @"\" + @delmasktwo);

                if (AttachmentHelper.DirectoryExists(SourceFolder + @"\" + @remdirtwo))
                {
                    // PreserveDirectoryRoot stays on only for this one directory, so the ".tok"
                    // folder keeps its own name inside the archive. It is switched off again so
                    // later files are not affected.
                    zip.PreserveDirectoryRoot = true;
                    zip.CompressDirectory(SourceFolder + @"\" + @remdirtwo, by);
                    zip.PreserveDirectoryRoot = false;
                }

                if (AttachmentHelper.FileExists(SourceFolder + @"\" + @delmaskone))
                {
                    // ParseFileList returns null when the file is missing. That is only safe here
                    // because FileExists() has just checked that the file exists.
                    aDel = ParseFileList(SourceFolder + @"\" + @delmaskone);
                    foreach (string del in aDel)
                    {
                        if (AttachmentHelper.FileExists(SourceFolder + @"\" + del + ".xla"))
                            zip.CompressFiles(by, SourceFolder + @"\" + del + ".xla");
                        if (AttachmentHelper.FileExists(SourceFolder + @"\" + del + ".d"))
                            zip.CompressFiles(by, SourceFolder + @"\" + del + ".d");
                    }
                }

                if (AttachmentHelper.FileExists(SourceFolder + @"\" + @delmasktwo))
                {
                    aDel = ParseFileList(SourceFolder + @"\" + @delmasktwo);
                    foreach (string del in aDel)
                    {
                        if (AttachmentHelper.FileExists(SourceFolder + @"\" + del + ".xla"))
                            zip.CompressFiles(by, SourceFolder + @"\" + del + ".xla");
                        if (AttachmentHelper.FileExists(SourceFolder + @"\" + del + ".d"))
                            zip.CompressFiles(by, SourceFolder + @"\" + del + ".d");
                    }
                }
             }

            }
            else
            {
                //dołączenie instrukcji wdrożenia
                if (FormatCode == 31 || FormatCode == 32 || FormatCode == 33 || FormatCode == 34 || FormatCode == 35)
                {
                    // The instruction file is attached only once, while the first item is
                    // processed, even when there are several items.
                    if (@as == 1)
                    {
                        string lwz = @do.GetValue(RegistrySettings.SettingKey.InstructionFile);
                        int by3 = lwz.LastIndexOf("\\");
                        // Keeps only the file name. When the stored value is empty, LastIndexOf is
                        // -1 and the result stays empty, so the check below skips it.
                        lwz = lwz.Substring (by3+1, lwz.Length-1-by3);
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
                // The attachment name is listed even when the file is missing. The missing file is
                // only reported here and then fails later in AddAttachment.
                if (!AttachmentHelper.FileExists(@in)) MissingFilesReport += String.Format("Plik {0} nie istnieje\n", @in);

                //jeżeli jest zdefiniowana maska do usunięcia na serwerze docelowym to taki plik też ląduje w mailu
                String delmask = String.Empty;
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

        if (UseSingleArchive)
        {
            ArchiveFileName = ltmp;
            ArchiveFullPath = by;
            FileNames.Add(ltmp);

            // Missing files only produce a warning. The archive, possibly incomplete, is still
            // attached.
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

    public static bool UploadArchives()
    {
        // Each recipient list must pass the helper check before the message is built. A failure
        // stops the send without showing a message here.
        if (!AttachmentHelper.IsValidEmailList (Hosts, false, false)) return false;
        if (!AttachmentHelper.IsValidEmailList (Users, false, false)) return false;
        if (!AttachmentHelper.IsValidEmailList (Passwords, false, false)) return false;

        // Stops only when all three lists (To, Cc and Bcc) are empty; one non-empty list is enough
        // to continue.
        if (Hosts.Length == 0 && Users.Length == 0 && Passwords.Length == 0)
        {
            MessageBox.Show("Nie można uruchomić wysyłki z powodu braku adresatów." , "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return false;
        }

        if (IsUploadConfigured(true) == false)
        {
            return false;
        }
        RegistrySettings lmtmp = new RegistrySettings();
        lmtmp.SubKeyPath = Environment.GetCommandLineArgs()[1];
        lmtmp.SubKeyPath = lmtmp.GetValue(RegistrySettings.SettingKey.ProfileKey) + "\\" + RegistrySettings.ValueNames[1];

        Transfer = new SmtpMailSender();
        Transfer.AddSentHandler(OnWorkerCompleted);

        Transfer.Host = lmtmp.GetValue(RegistrySettings.SettingKey.SmtpHost);
        Transfer.Port = Convert.ToInt32(lmtmp.GetValue(RegistrySettings.SettingKey.SmtpPort));
        Transfer.ReplyTo = lmtmp.GetValue(RegistrySettings.SettingKey.SmtpAddress);
        Transfer.Username = lmtmp.GetValue(RegistrySettings.SettingKey.SmtpUser);

        string ltmp = lmtmp.GetValue(RegistrySettings.SettingKey.SmtpPassword);
        ltmp = AttachmentHelper.UnprotectPassword (ltmp);
        // The stored SMTP password goes through two helper transformations before it is used.
        Transfer.Password = AttachmentHelper.DecodePassword(ltmp);
        Transfer.EnableSsl = (lmtmp.GetValue(RegistrySettings.SettingKey.SmtpSsl) == "1" ? true : false);

        // The configured SMTP address is used as both the sender and the reply-to address.
        Transfer.FromAddress = Transfer.ReplyTo;
        Transfer.FromName = RemoteBase;
        Transfer.Priority = TransferOption;

        ApplyTransferEntries(ref Transfer, 0, Hosts);
        ApplyTransferEntries(ref Transfer, 1, Users);
        ApplyTransferEntries(ref Transfer, 2, Passwords);

        string by = String.Empty;
        if (UseSingleArchive)
        {
            if (ArchiveFullPath != String.Empty )
            {
                if (Transfer.AddAttachment(ArchiveFullPath) == false) AttachmentHelper.WriteLog(Transfer.ErrorMessage);
            }
            by = CompressionErrors;
        }
        else
        {
            foreach (string @as in FileNames)
            {
                string @do = SourceFolder + @"\" + @as;
                if (@as != String.Empty)
                {
                    if (Transfer.AddAttachment(@do) == false)
                    {
                        by += String.Format("Plik {0} nie istnieje\n", @as);
                        AttachmentHelper.WriteLog(Transfer.ErrorMessage);
                    }
                }

            }
        }
        // Missing-file notes are appended to the body, set off by ";" and blank lines.
        if (by != String.Empty)
            by = String.Format(";{0}{1}{0}", "\n", by, "\n");

        Transfer.Subject = RemoteFolder;
        Transfer.Body = ResultPrefix + by;

        // Only interactive runs remember the recipients and texts, which later interactive send
        // runs load as the "Last" values.
        if (!IsSilent)
        {
            lmtmp.SetValue(RegistrySettings.SettingKey.LastFromName, RemoteBase);
            lmtmp.SetValue(RegistrySettings.SettingKey.LastTo, Hosts);
            lmtmp.SetValue(RegistrySettings.SettingKey.LastCc, Users);
            lmtmp.SetValue(RegistrySettings.SettingKey.LastBcc, Passwords);
            lmtmp.SetValue(RegistrySettings.SettingKey.LastSubject, RemoteFolder);
            lmtmp.SetValue(RegistrySettings.SettingKey.LastBody, ResultPrefix);
        }

        lmtmp = null;

        #region PDEmailSender
        // A false result here means the send could not start; delivery results arrive in
        // OnWorkerCompleted.
        if (Transfer.Send() == false)
        {
            string @do = String.Format("Wysyłanie nie powiodło się: {0}", Transfer.ErrorMessage);
            string @as = String.Format("Nie można wysłać wiadomości z powodu: {0} --- {1}", Transfer.ErrorMessage, BuildCompletionSummary());
            AttachmentHelper.WriteLog(@as);
            AttachmentHelper.WriteLog(".Anulowano wysyłkę. Wysyłanie nie powiodło się: " + Transfer.ErrorMessage);

            if (IsSilent == false) MessageBox.Show(@do, "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return false;
        }
        return true;
        #endregion
    }

    /// <summary>
    /// True when the profile names an SMTP host. The parameter only controls whether a missing host
    /// is shown to the user, and silent or recipient-preset runs never show it.
    /// </summary>
    public static bool IsUploadConfigured(bool @do)
    {
        //sprawdzenie ustawień serwera pocztowego w profilu

        RegistrySettings @as = new RegistrySettings();
        @as.SubKeyPath = Environment.GetCommandLineArgs()[1];
        @as.SubKeyPath = @as.GetValue(RegistrySettings.SettingKey.ProfileKey) + "\\" + RegistrySettings.ValueNames[1];

        if (@as.GetValue(RegistrySettings.SettingKey.SmtpHost) == string.Empty)
        {
            if (!IsSilent)
            {
                if (@do && !ShowSettingsDialog)
                {
                    MessageBox.Show("W profilu połączeniowym nie jest ustawiony adres serwera pocztowego wykorzystywany do bezpośredniej wysyłki wiadomości.", "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            @as = null;
            return false;
        }
        else
        {
            @as = null;
            return true;
        }
    }

    /// <summary>
    /// Runs when the asynchronous send finishes. It logs the outcome, shows it when the run is
    /// interactive, and always clears IsBusy last so the pump loop can end.
    /// </summary>
    public static void OnWorkerCompleted(object @as, MailSentEventArgs by)
    {
        string @do = BuildCompletionSummary();
        String @in, @if;
        bool @is = by.GetCompletedArgs().Cancelled;
        WorkSucceeded = (by.GetCompletedArgs().Error == null) && !@is;


        if (@is)
        {
            @in = "Anulowano wysłanie wiadomości";
            @if = ".Anulowano wysyłkę. " + @in;
            AttachmentHelper.WriteLog(".Anulowano wysyłkę wieloadresatową");
        }
        else
        {
            if (WorkSucceeded)
            {
                // A successful send with no existing attachments is logged as cancelled.
                if (@do == string.Empty)
                {
                    @in = "Nie załączono żadnych plików";
                    @if = ".Anulowano wysyłkę. " + @in;
                }
                else
                {
                    @in = "Przetwarzanie zakończone";
                    @if = string.Format("Wysłano wiadomość do {0} wraz z załącznikami: {1}", by.GetAllRecipients(), @do);
                }
                AttachmentHelper.WriteLog(".Prawidłowo zakończono wysyłkę wieloadresatową");
            }
            else
            {
                string lerror = by.GetCompletedArgs().Error.Message;
                // Keeps only the outer error text, before any nested "--->" part.
                int lpos = lerror.IndexOf("--->");
                if (lpos > 0)
                    lerror = lerror.Substring(0 , lpos);

                @in = String.Format("Wysyłanie nie powiodło się: {0}", lerror);
                @if = string.Format("Nie można dostarczyć wiadomości do {0} wraz z załącznikami: {1} z powodu: {2}", by.GetAllRecipients(), @do, lerror);
                AttachmentHelper.WriteLog(".Anulowano wysyłkę. Wysyłanie nie powiodło się: " + lerror);
            }
        }
        AttachmentHelper.WriteLog(@if);

        if (IsSilent == false)
        {
            // With preset recipients, only errors are shown; success is only logged.
            if ((ShowSettingsDialog == false) || (ShowSettingsDialog == true && by.GetCompletedArgs().Error != null) )
                MessageBox.Show(@in, "PD Email Sender", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        IsBusy = false;
    }

    public static void PumpMessagesWhileBusy()
    {
        // Runs at least once and spins without sleeping until IsBusy is false.
        do
        {
            Application.DoEvents();
        }
        while (IsBusy);
    }

    /// <summary>
    /// Lists only attachments that still exist on disk, each one quoted. An empty result means
    /// nothing was attached.
    /// </summary>
    public static string BuildCompletionSummary()
    {
        string by = string.Empty;
        if (UseSingleArchive)
        {
            if (ArchiveFullPath != string.Empty && AttachmentHelper.FileExists(ArchiveFullPath))
            {
                by += "\"" + ArchiveFileName + "\"";
            }
        }
        else
        {
            foreach (string @as in FileNames)
            {
                if (@as != String.Empty && AttachmentHelper.FileExists(SourceFolder + @"\" + @as) ) 
                    by += "\"" + @as + "\", ";
            }
            if (by != String.Empty)
                by = by.Substring(0, by.Length - 2);
        }

        return by;
    }

    /// <summary>
    /// Pobranie listy plików z pliku
    /// </summary>
    /// <param name="path"> pełna ścieżka do pliku </param>
    /// <returns></returns>
    public static string[] ParseFileList(string @path)
    {
        if (!(AttachmentHelper.FileExists(@path))) return null;

        //pobranie oryginalnych nazw plików do usunięcia
        System.Collections.ArrayList lstlist = new System.Collections.ArrayList();
        using (StreamReader lsr = new StreamReader(@path, true))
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
                    if (!(lstlist.Contains(file)))
                        lstlist.Add(file);
                }
            }
            lsr.Close();
        }

        // Duplicate names are dropped while reading, and the file order is kept.
        return (string[])lstlist.ToArray(typeof(string));
    }

    public static void ClearSettings()
    {
        RegistrySettings @as = new RegistrySettings();
        string by = Environment.GetCommandLineArgs()[1];
        @as.DeleteSubKey(by);
        @as = null;
    }

    public static void OpenArchiveFolder()
    {
        AttachmentHelper.OpenContainingFolder (ArchiveFullPath);
    }

    /// <summary>
    /// uusunięcie plików z dysku lokalnego po wysyłce
    /// </summary>
    public static void DeleteTempFiles()
    {
        try
        {
            // Deletes the job's archive path and then every attachment in SourceFolder. Each
            // failure is logged and does not stop the remaining deletions.
            if (File.Exists(ArchivePath))
            {
                File.Delete(ArchivePath);
            }
        }
        catch (Exception @as)
        {
            AttachmentHelper.WriteLog("Nie można usunąć pliku " + ArchivePath + " z powodu " + @as.Message);
        }

        //załączniki
        foreach (string @do in FileNames)
        {
            try
            {
                File.Delete(SourceFolder + @"\" + @do);
            }
            catch (Exception @as)
            {
                AttachmentHelper.WriteLog("Nie można usunąć pliku " + @do + " z powodu " + @as.Message);
            }
        }

    }

    public static void ReportArchiveResult()
    {
        MapiSession lotmp = new MapiSession();

        ApplyArchiveEntries (ref lotmp, 0, Hosts);
        ApplyArchiveEntries (ref lotmp, 1, Users);
        ApplyArchiveEntries (ref lotmp, 2, Passwords);

        string by = String.Empty;
        if (UseSingleArchive)
        {
            if (ArchiveFullPath != String.Empty) 
                lotmp.AddAttachment(ArchiveFullPath);
            by = CompressionErrors;
        }
        else
        {
            foreach (string lfile in FileNames)
            {
                string lpath = SourceFolder + @"\" + lfile;
                if (lfile != String.Empty) 
                    lotmp.AddAttachment(lpath);
            }
        }

        if (by != String.Empty)
            by = String.Format(";{0}{1}{0}", "\n", by, "\n");

        int loutcode;
        // Silent and recipient-preset runs send without the mail program's window.
        if (IsSilent || ShowSettingsDialog)
            loutcode = lotmp.SendMailSilently (RemoteFolder, ResultPrefix + by);
        else
            loutcode = lotmp.SendMailWithDialog(RemoteFolder, ResultPrefix + by);

        string ltmp = BuildCompletionSummary();

        string @do, @as;
        if (loutcode == 0)
        {
            AttachmentHelper.WriteLog(".Prawidłowo zakończono wysyłkę wieloadresatową");
            if (ltmp == string.Empty)
            {
                @do = "Nie załączono żadnych plików";
                @as = ".Anulowano wysyłkę. " + @do;
            }
            else
            {
                @do = "Wiadomość została przygotowana";
                @as = string.Format("Wiadomość została przygotowana do wysłania do {0} wraz z załącznikami: {1}", new MailSentEventArgs(null, Hosts, Users, Passwords).GetAllRecipients(), ltmp);
            }
        }
        else
        {
            @do = String.Format("Nie można przygotować wiadomości do wysłania z powodu: {0}", lotmp.GetLastErrorText());
            @as = String.Format("Nie można przygotować wiadomosci do wysłania: {0} --- {1}", @do, ltmp);
            AttachmentHelper.WriteLog (".Anulowano wysyłkę. Wysyłanie nie powiodło się: " + lotmp.GetLastErrorText());
        }
        AttachmentHelper.WriteLog(@as);

        lotmp = null;
    }

    public static void ApplyArchiveEntries (ref MapiSession @do, int by, string @as)
    {
        string[] @in;
        int @is;

        // Splits the ";"-separated list and skips empty or blank entries. The second argument
        // selects the list: 0 for To, 1 for Cc, 2 for Bcc.
        @in = @as.Split (new string[]{";"}, StringSplitOptions.None);
        for (@is = 0; @is < @in.Length; @is++)
        {
            if (@in[@is].Trim().Length != 0)
            {
               if (by == 0)
               {
                   @do.AddTo (@in[@is].Trim ());
               }
               if (by == 1)
               {
                   @do.AddCc (@in[@is].Trim ());
               }
               if (by == 2)
               {
                   @do.AddBcc (@in[@is].Trim ());
               }
            }
        }
    }

    /// <summary>
    /// The same splitting and list selection as ApplyArchiveEntries, but applied to the SMTP
    /// sender.
    /// </summary>
    public static void ApplyTransferEntries(ref SmtpMailSender @do, int by, string @as)
    {
        string[] @in;
        int @is;

        @in = @as.Split(new string[] { ";" }, StringSplitOptions.None);
        for (@is = 0; @is < @in.Length; @is++)
        {
            if (@in[@is].Trim().Length != 0)
            {
                if (by == 0)
                {
                    @do.AddTo(@in[@is].Trim());
                }
                if (by == 1)
                {
                    @do.AddCc(@in[@is].Trim());
                }
                if (by == 2)
                {
                    @do.AddBcc(@in[@is].Trim());
                }
            }
        }
    }

    public static void SignalWaitingProcess()
    {
        // Only single and silent runs signal the named event; a missing event is ignored.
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

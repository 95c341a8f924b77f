/*
 * Each test gets a fresh HKCU registry subtree named by a GUID, a temp folder and an SmtpListener.
 * The constructor writes a profile's options and a job that names the profile and lists two report
 * files; Dispose removes the subtree and stops the listener. RunJob starts the program with the
 * job key as its only argument and expects exit code 0 and the job key to be gone. Most tests
 * change one setting before RunJob, then inspect what the listener received or the file handed to
 * the mail program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Win32;
using MimeKit;
using Xunit;

/// <summary>
/// PDEmailSender.exe run as a program, with a job and a profile of the test's own in Mono's
/// registry (HKCU, removed afterwards) and a small SMTP server on localhost.
/// </summary>
public class PDEmailSenderTests : IDisposable
{
    private static readonly string Exe = ProgramRunner.ProgramPath("PDEmailSender", "PDEmailSender.exe");

    /// <summary>
    /// Format "N" gives 32 hex digits with no dashes, so concurrent runs never share a tree, and
    /// Dispose can delete the whole tree in one call.
    /// </summary>
    private readonly string root = @"Software\PrintAutomationTests\" + Guid.NewGuid().ToString("N");
    private readonly string folder = ProgramRunner.NewTempFolder();
    private readonly SmtpListener smtp = new SmtpListener();
    private readonly string jobKey;
    private readonly string profileKey;

    public PDEmailSenderTests()
    {
        jobKey = root + @"\job";
        profileKey = root + @"\profile";
        // The options live in a subkey of the profile key, named by the value name at index 1.
        string options = profileKey + @"\" + RegistrySettings.ValueNames[1];
        Set(options, RegistrySettings.SettingKey.SendMode, "1");
        Set(options, RegistrySettings.SettingKey.Silent, "1");
        Set(options, RegistrySettings.SettingKey.FromName, "Reports");
        Set(options, RegistrySettings.SettingKey.To, "to@example.test");
        Set(options, RegistrySettings.SettingKey.Cc, "cc@example.test");
        Set(options, RegistrySettings.SettingKey.Bcc, "bcc@example.test");
        Set(options, RegistrySettings.SettingKey.Subject, "Monthly report");
        Set(options, RegistrySettings.SettingKey.Body, "Please find the reports attached.");
        Set(options, RegistrySettings.SettingKey.SmtpHost, "127.0.0.1");
        Set(options, RegistrySettings.SettingKey.SmtpPort, smtp.Port.ToString());
        Set(options, RegistrySettings.SettingKey.SmtpAddress, "sender@example.test");
        Set(options, RegistrySettings.SettingKey.SmtpUser, "sender");
        // The session later shows the password "secret", so the program must reverse this
        // protection before logging in.
        Set(options, RegistrySettings.SettingKey.SmtpPassword, AttachmentHelper.ProtectPassword("secret"));
        Set(options, RegistrySettings.SettingKey.SmtpSsl, "0");

        Set(jobKey, RegistrySettings.SettingKey.ProfileKey, profileKey);
        Set(jobKey, RegistrySettings.SettingKey.Format, "0");
        // This count must match the two FilePath values written below.
        Set(jobKey, RegistrySettings.SettingKey.FileCount, "2");
        for (int i = 1; i <= 2; i++)
        {
            string file = Path.Combine(folder, "report_00000" + i + ".pdf");
            File.WriteAllText(file, "report " + i);
            // The job names its files the Windows way; MONO_IOMAP lets the program open them.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(jobKey))
            {
                // Each path goes under the FilePath value name with its number appended, for
                // example that name plus "1" and that name plus "2".
                key.SetValue(RegistrySettings.ValueNames[(int)RegistrySettings.SettingKey.FilePath] + i, file.Replace('/', '\\'));
            }
        }
    }

    public void Dispose()
    {
        // With false, a tree that is already gone does not throw.
        Registry.CurrentUser.DeleteSubKeyTree(root, false);
        smtp.Dispose();
    }

    private static void Set(string keyPath, RegistrySettings.SettingKey setting, string value)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
        {
            key.SetValue(RegistrySettings.ValueNames[(int)setting], value);
        }
    }

    private Dictionary<string, string> Environment()
    {
        // MAPI_OUTBOX is where quick mode's mapi-*.txt hand-over file is expected to appear.
        return new Dictionary<string, string> { { "MONO_IOMAP", "all" }, { "TMPDIR", folder }, { "MAPI_OUTBOX", folder } };
    }

    private void RunJob()
    {
        byte[] output;
        Assert.Equal(0, ProgramRunner.Run(Exe, Environment(), out output, jobKey));
        // A successful run must delete the job key.
        Assert.Null(Registry.CurrentUser.OpenSubKey(jobKey));
    }

    private MimeMessage SentMessage()
    {
        // Exactly one message must have arrived before its raw data is parsed.
        Assert.Single(smtp.Messages);
        return MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(smtp.Messages[0].Data)));
    }

    [Fact]
    public void SilentSendMailsTheJobFilesToTheProfileRecipients()
    {
        RunJob();

        SmtpListener.Session session = smtp.Messages.Single();
        Assert.Equal("sender", session.User);
        Assert.Equal("secret", session.Password);
        Assert.Equal("sender@example.test", session.From);
        // The envelope lists To, Cc and Bcc recipients in that order; Bcc must not be dropped from
        // it.
        Assert.Equal(new[] { "to@example.test", "cc@example.test", "bcc@example.test" }, session.Recipients);
        MimeMessage message = SentMessage();
        Assert.Equal("Monthly report", message.Subject);
        Assert.Equal("Please find the reports attached.", message.TextBody.Trim());
        // Attachments keep the files' names, in the order of their numbers in the job.
        Assert.Equal(new[] { "report_000001.pdf", "report_000002.pdf" }, message.Attachments.Select(part => ((MimePart)part).FileName));
    }

    [Fact]
    public void FormatThirtySevenSendsOneZipArchive()
    {
        // With format 37, both files arrive in one zip archive, each under its own name at the
        // archive root.
        Set(jobKey, RegistrySettings.SettingKey.Format, "37");

        RunJob();

        MimePart archive = (MimePart)SentMessage().Attachments.Single();
        MemoryStream content = new MemoryStream();
        archive.Content.DecodeTo(content);
        using (ZipArchive zip = new ZipArchive(new MemoryStream(content.ToArray())))
        {
            Assert.Equal(new[] { "report_000001.pdf", "report_000002.pdf" }, zip.Entries.Select(entry => entry.FullName));
            // Entries[1] is the second file, by the entry order asserted on the line above.
            Assert.Equal("report 2", new StreamReader(zip.Entries[1].Open()).ReadToEnd());
        }
    }

    [Fact]
    public void QuickModeHandsTheMessageToTheMailProgram()
    {
        // SendMode 0 sends no SMTP mail and hands the message over instead, numbering the
        // recipients 1 to 3 across To, Cc and Bcc.
        Set(profileKey + @"\" + RegistrySettings.ValueNames[1], RegistrySettings.SettingKey.SendMode, "0");

        RunJob();

        Assert.Empty(smtp.Messages);
        string handedOver = File.ReadAllText(Directory.GetFiles(folder, "mapi-*.txt").Single());
        Assert.Contains("Subject: Monthly report", handedOver);
        Assert.Contains("Recipient: 1 SMTP:to@example.test", handedOver);
        Assert.Contains("Recipient: 2 SMTP:cc@example.test", handedOver);
        Assert.Contains("Recipient: 3 SMTP:bcc@example.test", handedOver);
        Assert.Contains("Attachment: " + Path.Combine(folder, "report_000001.pdf"), handedOver);
        Assert.Contains("Attachment: " + Path.Combine(folder, "report_000002.pdf"), handedOver);
    }

    [Fact]
    public void InvalidRecipientStopsTheSend()
    {
        // One unparsable address in Cc stops the whole send, yet RunJob still expects exit code 0
        // and the job key deleted.
        Set(profileKey + @"\" + RegistrySettings.ValueNames[1], RegistrySettings.SettingKey.Cc, "cc@example.test; not an address");

        RunJob();

        Assert.Empty(smtp.Messages);
    }

    [Fact]
    public void ProfileNameIsReadBackUnderItsIndex()
    {
        RegistrySettings settings = new RegistrySettings();
        settings.SubKeyPath = root + @"\names";
        // The name is written and read back through the same index, so both calls must set
        // ProfileIndex 2 first.
        settings.ProfileIndex = 2;
        settings.SetValue(RegistrySettings.SettingKey.ProfileName, "Second");

        Assert.Equal("Second", settings.GetValue(RegistrySettings.SettingKey.ProfileName));
    }

    [Fact]
    public void TestSendReachesTheGivenAddress()
    {
        // host, port, user, password, SSL flag, address; the program ends in a message box.
        using (Process process = ProgramRunner.Start(Exe, Environment(), "127.0.0.1", smtp.Port.ToString(), "sender", "secret", "0", "check@example.test"))
        {
            try
            {
                // Waits up to 60 seconds for one message to reach the listener.
                Assert.True(smtp.WaitForMessages(1, 60000));
                SmtpListener.Session session = smtp.Messages.Single();
                Assert.Equal(new[] { "check@example.test" }, session.Recipients);
                Assert.Equal("secret", session.Password);
                string log = Path.Combine(folder, "PDEmailSender.log");
                // The log is polled every 100 ms for up to 30 seconds until it holds the expected
                // table string, because the program writes the log after it sends.
                DateTime end = DateTime.Now.AddSeconds(30);
                while (!(File.Exists(log) && File.ReadAllText(log).Contains(StringTable.Get(-1526460855))) && DateTime.Now < end)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Contains(StringTable.Get(-1526460855), File.ReadAllText(log));
            }
            finally
            {
                process.Kill();
            }
        }
    }
}

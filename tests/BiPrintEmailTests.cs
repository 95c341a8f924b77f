/*
 * Runs BiPrintEmail.exe as a separate process and checks both its exit code and the 2052-byte
 * record it writes to standard output. The record is an Int32 code read with BitConverter,
 * followed by 2048 bytes of UTF-16 text. Print writes the mail text to mail.eml in this test's
 * temp folder, points TMPDIR at an empty tmp sub-folder and passes six arguments. The tests then
 * load the files the program printed with MimeKit. The failure test calls ProgramRunner.Run
 * directly for the cases where the argument count or the mail file must differ from what Print
 * passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeKit;
using Xunit;

/// <summary>
/// BiPrintEmail.exe run as the print service runs it: mail file, output, printer, flag, output
/// mode and a sixth argument; it answers with one 2052-byte record on standard output.
/// </summary>
public class BiPrintEmailTests
{
    // Flag 0x21: digit 5 "0" (no sub-folder), digit 6 "2" (merge off), digit 7 "1" (body and
    // attachments).
    private const string FlagNoMerge = "33";

    private static readonly string Exe = ProgramRunner.ProgramPath("BiPrintEmail", "BiPrintEmail.exe");

    /// <summary>
    /// Two attachments share the name notes.txt so the numbered-name rule can be checked, and
    /// data.bin is base64-encoded so the test can check that it is printed decoded.
    /// </summary>
    private const string MailWithAttachments =
        "From: a@example.test\nTo: b@example.test\nSubject: Report\nMIME-Version: 1.0\n" +
        "Content-Type: multipart/mixed; boundary=\"XX\"\n\n" +
        "--XX\nContent-Type: multipart/alternative; boundary=\"YY\"\n\n" +
        "--YY\nContent-Type: text/plain; charset=utf-8\n\nPlain body\n" +
        "--YY\nContent-Type: text/html; charset=utf-8\n\n<html><body><b>HTML body</b></body></html>\n--YY--\n" +
        "--XX\nContent-Type: text/plain; name=\"notes.txt\"\nContent-Disposition: attachment; filename=\"notes.txt\"\n\nfirst attachment\n" +
        "--XX\nContent-Type: application/octet-stream; name=\"data.bin\"\nContent-Disposition: attachment; filename=\"data.bin\"\n" +
        "Content-Transfer-Encoding: base64\n\nAAECAwQ=\n" +
        "--XX\nContent-Type: text/plain; name=\"notes.txt\"\nContent-Disposition: attachment; filename=\"notes.txt\"\n\nsecond attachment\n--XX--\n";

    // Encrypted with openssl smime for a certificate whose private key was thrown away.
    private const string EncryptedMail =
        "To: b@x.test\nFrom: a@x.test\nSubject: S\nMIME-Version: 1.0\n" +
        "Content-Disposition: attachment; filename=\"smime.p7m\"\n" +
        "Content-Type: application/x-pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\"\n" +
        "Content-Transfer-Encoding: base64\n\n" +
        "MIIBvAYJKoZIhvcNAQcDoIIBrTCCAakCAQAxggFEMIIBQAIBADAoMBAxDjAMBgNV\n" +
        "BAMMBXByb2JlAhQ4aH6md0Q9E5LgxjwwnKw/rjJBJzANBgkqhkiG9w0BAQEFAASC\n" +
        "AQCwdQre59ocBhd82TsFsxwQuwi4QJfbIcenc6ta2HYaPnJrGsNB44MFbj8Uce3Z\n" +
        "EFaGBtrBlVWIViIwbdyN66gDlPzfr6PHZ8CT/3iFCHDJ6j3m9PP842q6pSGRupj2\n" +
        "Ofqqv8XjlLXUrYMbFOkxgMOlKvPcMEPrzUz6z8rgThnr4k+KNKwzbR27E0c91zTd\n" +
        "qdyDsVvRemgfeGnRftzo5jsdNX4/OGm06x4xyQgYCTf5g8SPv8y8IRuYWfyqupEZ\n" +
        "gh8nzjDCo17kpU/pEcai8w0na4A5PR4uOIcXcjlYx0Z+QVrRMLz+7H3jmDjF3dwP\n" +
        "XjjAv7HLh05GRTo1w1Wj1yl9MFwGCSqGSIb3DQEHATAdBglghkgBZQMEASoEEIDI\n" +
        "YAq9hUzzI2ovPh0nN6GAMPvlVD+dW7UfbSrFONQYGNxktONpR/2n5TM/d3lpMc+N\n" +
        "0ISbcDmc1j6jkjVjc9vrSg==\n";

    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets its own folder.
    /// </summary>
    private readonly string folder = ProgramRunner.NewTempFolder();

    /// <summary>
    /// Only the mail, output, flag and mode vary between calls; the printer name "Printer" and the
    /// sixth argument "x" are always the same.
    /// </summary>
    private int Print(string mailText, string output, string flag, string mode, out int recordCode, out string recordText)
    {
        string mail = Path.Combine(folder, "mail.eml");
        File.WriteAllText(mail, mailText);
        Directory.CreateDirectory(Path.Combine(folder, "tmp"));
        // On Mono, Path.GetTempPath follows TMPDIR, so the program's working files land in tmp,
        // where the first test checks that none are left.
        Dictionary<string, string> environment = new Dictionary<string, string> { { "TMPDIR", Path.Combine(folder, "tmp") } };
        byte[] record;
        int exitCode = ProgramRunner.Run(Exe, environment, out record, mail, output, "Printer", flag, mode, "x");
        // The length is checked before the record is read, so a short record fails here rather
        // than throwing inside ToInt32 or GetString.
        Assert.Equal(2052, record.Length);
        recordCode = BitConverter.ToInt32(record, 0);
        // Bytes 4 to 2051 (1024 UTF-16 characters) are cut at the first NUL, so the zero padding
        // is dropped; "OK" followed by zeros gives "OK".
        recordText = Encoding.Unicode.GetString(record, 4, 2048).Split('\0')[0];
        return exitCode;
    }

    [Fact]
    public void PrintsBodyAndAttachmentsToOutputFolder()
    {
        string output = Directory.CreateDirectory(Path.Combine(folder, "out")).FullName;
        int code;
        string text;

        Assert.Equal(0, Print(MailWithAttachments, output, FlagNoMerge, "1", out code, out text));

        Assert.Equal(0, code);
        Assert.Equal("OK", text);
        // Mode 1: the body goes to a file named after the mail, each attachment into the folder.
        MimeMessage body = MimeMessage.Load(Path.Combine(output, "mail"));
        Assert.Contains("<b>HTML body</b>", body.HtmlBody);
        // The printed body is expected to hold only the HTML view: the plain view and all three
        // attachments are absent from it.
        Assert.Null(body.TextBody);
        Assert.Empty(body.Attachments);
        Assert.Equal("first attachment", File.ReadAllText(Path.Combine(output, "notes.txt")));
        Assert.Equal(new byte[] { 0, 1, 2, 3, 4 }, File.ReadAllBytes(Path.Combine(output, "data.bin")));
        // A second attachment of the same name is kept and printed under a numbered name.
        Assert.Equal("second attachment", File.ReadAllText(Path.Combine(output, "notes (2).txt")));
        // Leftover files under TMPDIR fail the test, so the program must remove whatever it
        // created there.
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(folder, "tmp")));
    }

    [Fact]
    public void PrintsTextOnlyBodyAsEncodedPre()
    {
        string output = Path.Combine(folder, "report.pdf");
        int code;
        string text;

        Assert.Equal(0, Print("From: a@example.test\nSubject: T\nContent-Type: text/plain\n\nif a < b & c\n", output, FlagNoMerge, "2", out code, out text));

        // In mode 2 the output path is the MIME file itself, and a text-only body must come back
        // as HTML inside pre, with < and & escaped.
        Assert.Equal("<pre>if a &lt; b &amp; c\n</pre>", MimeMessage.Load(output).HtmlBody);
    }

    [Fact]
    public void ReportsEachFailureWithItsCode()
    {
        int code;
        string text;
        byte[] output;

        // Three arguments instead of six give exit code 160, while the record's own code is 1.
        Assert.Equal(160, ProgramRunner.Run(Exe, null, out output, "a", "b", "c"));
        Assert.Equal(2052, output.Length);
        Assert.Equal(1, BitConverter.ToInt32(output, 0));

        Assert.Equal(133, ProgramRunner.Run(Exe, null, out output, Path.Combine(folder, "none.eml"), folder, "P", FlagNoMerge, "1", "x"));
        Assert.Equal(133, BitConverter.ToInt32(output, 0));

        // The recipient's private key does not exist, so decryption fails with 134 in both the
        // exit code and the record.
        Assert.Equal(134, Print(EncryptedMail, folder, FlagNoMerge, "1", out code, out text));
        Assert.Equal(134, code);

        // An output file in a folder that does not exist gives record code 135, and the record's
        // text must name the path.
        Assert.NotEqual(0, Print(MailWithAttachments, Path.Combine(folder, "missing", "out.pdf"), FlagNoMerge, "2", out code, out text));
        Assert.Equal(135, code);
        Assert.Contains("missing", text);
    }
}

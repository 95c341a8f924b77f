using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// PrintHTML.exe: the HTML file and /e"close event". Named events are per process under Mono, so
/// here every close event is one that does not exist.
/// </summary>
public class PrintHtmlTests
{
    private static readonly string Exe = ProgramRunner.ProgramPath("PrintHTML", "PrintHTML.exe");

    [Fact]
    public void RefusesMissingArgumentsAndUnknownCloseEvent()
    {
        byte[] output;
        Assert.Equal(160, ProgramRunner.Run(Exe, null, out output));

        string page = Path.Combine(ProgramRunner.NewTempFolder(), "page.html");
        File.WriteAllText(page, "<html><body>page</body></html>");
        // Without a display: when the exit meets the main thread in Mono's X11 calls, Mono can
        // stall the process for half a minute or more before it ends it.
        Dictionary<string, string> noDisplay = new Dictionary<string, string> { { "DISPLAY", "" } };
        using (Process process = ProgramRunner.Start(Exe, noDisplay, page, "/e\"NoSuchCloseEvent\""))
        {
            System.Threading.Tasks.Task<string> messages = process.StandardOutput.ReadToEndAsync();
            System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
            Assert.True(process.WaitForExit(60000));
            // The close-event thread ends the process with 96. When Mono's WebBrowser, which has
            // no engine here, already exists by then, Mono finalizes it on the way out and its
            // Dispose throws, which ends the process with 255 instead. When the exit comes while
            // the main thread is in the WebBrowser's native code, Mono aborts the process (134).
            if (process.ExitCode == 134)
            {
                Assert.Contains("at PrintHTML.HtmlPrinter:", messages.Result);
            }
            else if (process.ExitCode != 96)
            {
                Assert.Equal(255, process.ExitCode);
                Assert.Contains("at System.Windows.Forms.WebBrowserBase.Dispose", errors.Result);
            }
        }
    }
}

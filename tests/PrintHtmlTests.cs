using System.IO;
using Xunit;

/// <summary>
/// PrintHTML.exe: the HTML file and /e"close event". Named events are per process under Mono, so
/// here every close event is one that does not exist.
/// </summary>
public class PrintHtmlTests
{
    private static readonly string Exe = ProgramRunner.ProgramPath("002_PrintHTML", "PrintHTML.exe");

    [Fact]
    public void RefusesMissingArgumentsAndUnknownCloseEvent()
    {
        byte[] output;
        Assert.Equal(160, ProgramRunner.Run(Exe, null, out output));

        string page = Path.Combine(ProgramRunner.NewTempFolder(), "page.html");
        File.WriteAllText(page, "<html><body>page</body></html>");
        Assert.Equal(96, ProgramRunner.Run(Exe, null, out output, page, "/e\"NoSuchCloseEvent\""));
    }
}

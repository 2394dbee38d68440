/*
 * Checks the PDF tool both as a separate process and in-process. RunTool starts the built
 * bramenex-pdf.dll under dotnet, writes the document to its stdin and collects stdout, where a
 * good run gives a page-count line and then one text line per page. The cap test calls
 * PdfHelper.Run directly, with a size limit one byte below the document.
 */
using System.Diagnostics;
using System.Text;
using Bramenex.Pdf;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Bramenex.Pdf.Tests;

public class PdfToolTests
{
    /// <summary>
    /// Builds a two-page A4 document (sizes in points), with one Helvetica line per page.
    /// </summary>
    private static byte[] TwoPages()
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        builder.AddPage(595, 842).AddText("Erste Seite Angebot", 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
        builder.AddPage(595, 842).AddText("Zweite Seite Rechnung", 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
        return builder.Build();
    }

    /// <summary>Runs the built tool as the program does: the document on stdin, JSON lines on stdout.</summary>
    private static (int Code, string Output) RunTool(byte[] input)
    {
        var tool = Path.Combine(AppContext.BaseDirectory, "bramenex-pdf.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{tool}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        using var process = Process.Start(start)!;
        // Reading starts before writing, so the tool can't block on a full stdout pipe while the
        // test is still writing stdin.
        var reading = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.BaseStream.Write(input);
        // Closing stdin marks the end of the document for the tool.
        process.StandardInput.Close();
        process.WaitForExit();
        return (process.ExitCode, reading.Result);
    }

    [Fact]
    public void TwoPagePdfComesBackAsPageCountAndOneTextLinePerPage()
    {
        var (code, output) = RunTool(TwoPages());

        Assert.Equal(PdfHelper.Done, code);
        var lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // Expects {"pages":2} and then one text line for each of the two pages.
        Assert.Equal(3, lines.Length);
        Assert.Equal("{\"pages\":2}", lines[0]);
        Assert.Contains("Erste Seite Angebot", lines[1]);
        Assert.Contains("Zweite Seite Rechnung", lines[2]);
        Assert.StartsWith("{\"text\":", lines[2]);
    }

    [Fact]
    public void InputThatIsNotAPdfIsUnreadable()
    {
        var (code, output) = RunTool(Encoding.UTF8.GetBytes("kein PDF, nur Text"));

        Assert.Equal(PdfHelper.Unreadable, code);
        // An unreadable input writes nothing at all to stdout.
        Assert.Equal("", output);
    }

    [Fact]
    public void InputPastTheCapIsUnreadable()
    {
        var pdf = TwoPages();
        using var output = new MemoryStream();

        // A cap of pdf.Length - 1 is one byte short of the input, so even a valid PDF is refused.
        var code = PdfHelper.Run(new MemoryStream(pdf), output, new NoOcr(), pdf.Length - 1);

        Assert.Equal(PdfHelper.Unreadable, code);
        Assert.Equal(0, output.Length);
    }
}

using System.Runtime.Versioning;
using Bramenex.Pdf;

static int ExecuteMain(string[] args)
{
    try
    {
        using var input = Console.OpenStandardInput();
        using var output = Console.OpenStandardOutput();
        // image-only pages: local OCR via the built-in Windows.Media.Ocr engine
        return PdfHelper.Run(input, output, new WindowsPageOcr());
    }
    catch (Exception) // missing stdout or IO error
    {
        // Any failure, including missing standard streams, exits with code 1.
        return 1;
    }
}

return ExecuteMain(args);

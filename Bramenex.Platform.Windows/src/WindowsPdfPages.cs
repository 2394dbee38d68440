using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Versioning;
using Bramenex.Client.Platform;
using Microsoft.Extensions.Logging;
using Windows.Data.Pdf;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Bramenex.Platform.Windows;

/// <summary>Page pictures through Windows' own PDF renderer (Windows.Data.Pdf), as PNGs of the
/// asked width.</summary>
[SupportedOSPlatform("windows10.0.19041.0")]
public sealed class WindowsPdfPages(ILogger log) : IPdfPages
{
    public async Task<PdfPictures> RenderAsync(string path, int maxPages, int width, CancellationToken ct = default)
    {
        PdfDocument document;
        try
        {
            var file = await StorageFile.GetFileFromPathAsync(Path.GetFullPath(path)).AsTask(ct);
            document = await PdfDocument.LoadFromFileAsync(file).AsTask(ct);
        }
        catch (COMException e)
        {
            // Damaged, not a PDF, or locked with a password: no pictures, the preview shows none.
            log.LogInformation("pdf pages: not rendered ({Code:X8})", e.HResult);
            return new PdfPictures([], 0);
        }

        var pages = new List<byte[]>();
        // The options are the same for every page: the asked width, PNG out.
        var options = new PdfPageRenderOptions { DestinationWidth = (uint)width, BitmapEncoderId = BitmapEncoder.PngEncoderId };
        for (uint i = 0; i < Math.Min(document.PageCount, (uint)maxPages); i++)
        {
            using var page = document.GetPage(i);
            using var stream = new InMemoryRandomAccessStream();
            await page.RenderToStreamAsync(stream, options).AsTask(ct);
            var png = new byte[stream.Size];
            await stream.GetInputStreamAt(0).ReadAsync(png.AsBuffer(), (uint)png.Length, InputStreamOptions.None).AsTask(ct);
            pages.Add(png);
        }
        return new PdfPictures(pages, (int)document.PageCount);
    }
}

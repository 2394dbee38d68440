/*
 * Extracts text from image-only PDF pages by rendering each page to a bitmap and running the
 * Windows OCR engine on it. Open picks an engine with Engine, copies the PDF bytes into an
 * in-memory WinRT stream, loads the document from it, and wraps all three in a Session; it returns
 * null when no engine exists or the load throws. Session.Recognize renders one page, decodes it to
 * a bitmap and returns the recognized lines joined by newlines, or null on any failure. The
 * session owns the stream that backs the loaded document, so Recognize calls belong before
 * Dispose.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using Windows.Data.Pdf;
using Windows.Globalization;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;
using Windows.UI;

namespace Bramenex.Pdf;

/// <summary>
/// Fallback OCR for image-only pages, via the built-in Windows.Media.Ocr engine
/// (zero download, zero network): each page is rendered at up to 200 DPI and the
/// resulting bitmap is recognized. An engine in one of the preferred languages is used.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
public sealed class WindowsPageOcr : IPageOcr
{
    private const double Dpi = 200.0;
    private const double MaxEdge = 3000.0;
    private const double Dip = 96.0;

    public IOcrSession? Open(ReadOnlyMemory<byte> pdf)
    {
        var engine = Engine();
        if (engine == null)
            return null;

        var stream = new InMemoryRandomAccessStream();
        try
        {
            // When the memory is backed by an array, that array segment is wrapped directly;
            // otherwise ToArray makes a copy first.
            IBuffer buffer = MemoryMarshal.TryGetArray(pdf, out var seg)
                    ? seg.Array!.AsBuffer(seg.Offset, seg.Count)
                    : pdf.ToArray().AsBuffer();
            stream.WriteAsync(buffer).AsTask().GetAwaiter().GetResult();
            // Writing leaves the position at the end, so the stream is rewound before the document
            // is read from it.
            stream.Seek(0);
            var doc = PdfDocument.LoadFromStreamAsync(stream).AsTask().GetAwaiter().GetResult();
            return new Session(engine, doc, stream);
        }
        catch (Exception) // corrupt PDF
        {
            stream.Dispose();
            return null;
        }
    }

    /// <summary>
    /// First engine in one of the preferred languages; otherwise the engine for the
    /// user-profile languages.
    /// </summary>
    private static OcrEngine? Engine()
    {
        var preferred = new[] { "de", "en" };
        // The order sets the priority: a German recognizer wins over an English one. Only the
        // primary subtag is compared, so "en-US" matches "en".
        for (var i = 0; i < preferred.Length; i++)
        {
            var primary = preferred[i];
            var language = OcrEngine.AvailableRecognizerLanguages
                .FirstOrDefault(l => l.LanguageTag.Split('-')[0].Equals(primary, StringComparison.OrdinalIgnoreCase));
            var candidate = language == null ? null : OcrEngine.TryCreateFromLanguage(language);
            if (candidate != null)
            {
                return candidate;
            }
        }

        return OcrEngine.TryCreateFromUserProfileLanguages();
    }

    private sealed class Session(OcrEngine engine, PdfDocument doc, InMemoryRandomAccessStream stream) : IOcrSession
    {
        public string? Recognize(int pageIndex)
        {
            try
            {
                // An out-of-range index yields null rather than an exception.
                if (pageIndex < 0 || pageIndex >= (int)doc.PageCount)
                    return null;
                using var page = doc.GetPage((uint)pageIndex);

                var size = page.Size;
                var maxEdge = Math.Min(MaxEdge, OcrEngine.MaxImageDimension);
                // Scale is the smaller of 200/96 and the edge cap over the longer side. For a
                // 793.7×1122.5 page with a 3000 cap, 3000/1122.5 is about 2.67, so 2.083 wins and
                // the page renders at 1653×2338. The floor of 1.0 prevents division by zero on a
                // zero-sized page.
                var scale = Math.Min(Dpi / Dip, maxEdge / Math.Max(Math.Max(size.Width, size.Height), 1.0));
                var w = (uint)(size.Width * scale);
                var h = (uint)(size.Height * scale);
                // The truncating casts give zero for very small or degenerate pages, which cannot
                // be rendered.
                if (w == 0 || h == 0)
                    return null;

                // white background
                using var rendered = new InMemoryRandomAccessStream();
                page.RenderToStreamAsync(rendered, new PdfPageRenderOptions
                {
                    DestinationWidth = w,
                    DestinationHeight = h,
                    BackgroundColor = Color.FromArgb(255, 255, 255, 255),
                }).AsTask().GetAwaiter().GetResult();
                rendered.Seek(0);
                var decoder = BitmapDecoder.CreateAsync(rendered).AsTask().GetAwaiter().GetResult();
                // This is a second cap in case the rendered bitmap still exceeds the edge limit.
                // It is normally 1.0, and the Max(1u, …) floors keep both dimensions nonzero.
                var shrink = Math.Min(1.0, maxEdge / Math.Max(decoder.PixelWidth, decoder.PixelHeight));
                var transform = new BitmapTransform
                {
                    ScaledWidth = Math.Max(1u, (uint)(decoder.PixelWidth * shrink)),
                    ScaledHeight = Math.Max(1u, (uint)(decoder.PixelHeight * shrink)),
                    InterpolationMode = BitmapInterpolationMode.Fant,
                };
                using var bitmap = decoder.GetSoftwareBitmapAsync(
                    BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, transform,
                    ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage)
                .AsTask().GetAwaiter().GetResult();

                var result = engine.RecognizeAsync(bitmap).AsTask().GetAwaiter().GetResult();
                // A page with no recognized lines returns an empty string, not null.
                return string.Join("\n", result.Lines.Select(l => l.Text));
            }
            catch (Exception) // OOM on enormous pages, recognizer issues, …
            {
                return null;
            }
        }

        /// <summary>
        /// This releases only the stream backing the document.
        /// </summary>
        public void Dispose() => stream.Dispose();
    }
}

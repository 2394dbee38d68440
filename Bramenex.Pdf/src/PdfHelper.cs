using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.Exceptions;
using UglyToad.PdfPig.Logging;

namespace Bramenex.Pdf;

/// <summary>
/// Presentation-free adapter: document in by a stream, per-page text out as JSON Lines on
/// another stream. No window, file dialog, clipboard, or application state.
/// </summary>
public static class PdfHelper
{
    /// <summary>A document was inspected.</summary>
    public const int Done = 0;

    /// <summary>Input unreadable, too large, or without pages.</summary>
    public const int Unreadable = 1;

    /// <summary>Encrypted document awaiting a password.</summary>
    public const int NeedsPassword = 2;

    /// <summary>A request larger than this is refused rather than buffered without bound.</summary>
    internal const int MaxInput = 100 * 1024 * 1024;

    /// <summary>Pages whose text layer shows fewer visible characters than this qualify for
    /// recognition: the guard that keeps a page with real text unmarked.</summary>
    internal const int ScanBelow = 16;

    /// <summary>Page text is capped at this many UTF-16 units, so a looping recognizer cannot
    /// produce an unbounded line; the cut never splits a surrogate pair.</summary>
    internal const int MaxPageChars = 512 * 1024;

    public static int Run(Stream input, Stream output, IPageOcr ocr) =>
        Run(input, output, ocr, MaxInput);

    /// <summary>Tests lower the cap to reach the overflow branch with a small buffer.</summary>
    internal static int Run(Stream input, Stream output, IPageOcr ocr, int maxInput)
    {
        // A null result means the input ran past maxInput; that reports as Unreadable.
        var data = ReadAll(input, maxInput);
        if (data is null)
        {
            return Unreadable;
        }

        PdfDocument? doc = null;
        int pages;
        try
        {
            // Lenient parsing and skipped fonts let damaged files open, and the silent logger
            // keeps parse warnings out of the output.
            doc = PdfDocument.Open(data.Value, new ParsingOptions
            {
                UseLenientParsing = true,
                SkipMissingFonts = true,
                Logger = Silent.Instance
            });
            pages = doc.NumberOfPages;
        }
        catch (PdfDocumentEncryptedException)
        {
            // Open may have thrown before assigning doc, so it can still be null here.
            doc?.Dispose();
            return NeedsPassword;
        }
        catch (Exception)
        {
            doc?.Dispose();
            return Unreadable;
        }

        using (doc)
        {
            if (pages < 1)
            {
                return Unreadable;
            }

            var writer = new LineWriter(output);
            // A failed write means the output is gone, so the run stops and still reports Done.
            if (!writer.Write(w => w.WriteNumber("pages", pages)))
            {
                return Done;
            }

            IOcrSession? session = null;
            var opened = false;
            try
            {
                for (var i = 0; i < pages; i++)
                {
                    var text = PageText(doc, i + 1);
                    var recognized = false;

                    if (Visible(text) < ScanBelow)
                    {
                        // The session is opened at most once, and only when a page first
                        // qualifies. A null session is not retried.
                        if (!opened)
                        {
                            opened = true;
                            session = OpenOcr(ocr, data.Value);
                        }

                        // Recognition takes the zero-based index, while PageText takes the
                        // one-based page number.
                        var ocrRead = Recognize(session, i);
                        // The recognized text wins only when it is longer in UTF-16 units. With a
                        // 10-unit layer and a 9-unit reading, the layer stays.
                        if (ocrRead is not null && ocrRead.Length > text.Length)
                        {
                            text = ocrRead;
                            recognized = true;
                        }
                    }

                    // Cleaning comes after the choice, so the cap and surrogate repair apply to
                    // either source.
                    text = Clean(text);
                    if (!writer.Write(w =>
                        {
                            w.WriteString("text", text);
                            if (recognized)
                            {
                                // Optional trailing key: only recognized pages carry it.
                                w.WriteBoolean("ocr", true);
                            }
                        }))
                    {
                        return Done;
                    }
                }
            }
            finally
            {
                // The session is disposed even when a write fails or a page throws.
                session?.Dispose();
            }
        }

        return Done;
    }

    private static ReadOnlyMemory<byte>? ReadAll(Stream input, int max)
    {
        var buffer = new MemoryStream();
        var bytes = new byte[81920];
        int read;
        while ((read = input.Read(bytes, 0, bytes.Length)) > 0)
        {
            // The check runs before appending, so exactly max bytes are accepted. With max 100,
            // reads of 60 then 41 are refused.
            if (buffer.Length + read > max)
            {
                return null;
            }

            buffer.Write(bytes, 0, read);
        }

        // Only the written length is exposed, because the backing array's capacity can exceed it.
        return buffer.GetBuffer().AsMemory(0, (int)buffer.Length);
    }

    /// <summary>One page's text; a page that cannot be read inspects as empty rather than
    /// failing the request.</summary>
    private static string PageText(PdfDocument doc, int number)
    {
        try
        {
            return ContentOrderTextExtractor.GetText(doc.GetPage(number)).ReplaceLineEndings("\n");
        }
        catch (Exception)
        {
            return "";
        }
    }

    private static IOcrSession? OpenOcr(IPageOcr ocr, ReadOnlyMemory<byte> data)
    {
        try
        {
            return ocr.Open(data);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// One page's recognized text; any recognizer trouble reads as no text rather than
    /// failing the inspection.
    /// </summary>
    private static string? Recognize(IOcrSession? session, int index)
    {
        if (session is null)
        {
            return null;
        }

        try
        {
            return session.Recognize(index)?.ReplaceLineEndings("\n");
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Non-whitespace characters: the scanned-page test compares this with a character
    /// count, not a byte count, so one CJK character carries its script's weight.</summary>
    internal static int Visible(string text)
    {
        var n = 0;
        foreach (var c in text)
        {
            // A page of only spaces and line breaks counts as empty.
            if (!char.IsWhiteSpace(c))
            {
                n++;
            }
        }

        return n;
    }

    /// <summary>
    /// Caps the text and replaces lone surrogates with U+FFFD, since the JSON encoder rejects
    /// them with a thrown exception.
    /// </summary>
    internal static string Clean(string text)
    {
        if (text.Length > MaxPageChars)
        {
            var keep = MaxPageChars;
            // Cutting before a trailing high surrogate keeps its pair whole, leaving 524287 units
            // instead.
            if (char.IsHighSurrogate(text[keep - 1]))
            {
                keep--;
            }

            text = text[..keep];
        }

        char[]? chars = null;
        for (var i = 0; i < text.Length; i++)
        {
            if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                // A valid pair is kept, and its low half is skipped.
                i++;
            }
            else if (char.IsSurrogate(text[i]))
            {
                // The copy is made on the first lone surrogate only. Text without one returns
                // unchanged and unallocated.
                chars ??= text.ToCharArray();
                chars[i] = '\uFFFD';
            }
        }

        return chars is null ? text : new string(chars);
    }

    private static readonly JsonWriterOptions Options = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    private sealed class LineWriter(Stream output)
    {
        private readonly MemoryStream _line = new();

        public bool Write(Action<Utf8JsonWriter> body)
        {
            // The buffer is reused, and resetting it keeps the previous record out of this one.
            _line.SetLength(0);
            using (var json = new Utf8JsonWriter(_line, Options))
            {
                json.WriteStartObject();
                body(json);
                json.WriteEndObject();
            }
            // Unindented JSON holds no newline, so this byte alone separates records.
            _line.WriteByte((byte)'\n');

            try
            {
                // The record is built first, so a throw from the body never reaches the output.
                // The flush after each line lets readers see pages as they are produced.
                output.Write(_line.GetBuffer(), 0, (int)_line.Length);
                output.Flush();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Parse warnings are upstream diagnostics about malformed or extended structure, not this
    /// tool's failure channel.
    /// </summary>
    private sealed class Silent : ILog
    {
        public static readonly Silent Instance = new();

        public void Debug(string message) { }
        public void Debug(string message, Exception ex) { }
        public void Warn(string message) { }
        public void Error(string message) { }
        public void Error(string message, Exception ex) { }
    }
}

namespace Bramenex.Pdf;

/// <summary>
/// Recognition of pages that carry no text layer: scanned pages and photographs.
/// </summary>
public interface IPageOcr
{
    /// <summary>
    /// Loads the recognizer's state for one request, returning null when it cannot come
    /// up: no session, no OCR, never a failed inspection. Pages are then looked up at
    /// 0..pages-1 on the returned session.
    /// </summary>
    IOcrSession? Open(ReadOnlyMemory<byte> pdf);
}

/// <summary>
/// One request's recognition state. Sessions are used single-threaded, one page at a
/// time, and disposed with the request.
/// </summary>
public interface IOcrSession : IDisposable
{
    /// <summary>
    /// Recognized text for one page, or null when there was nothing worth keeping (a
    /// blank page, rendering trouble).
    /// </summary>
    string? Recognize(int pageIndex);
}

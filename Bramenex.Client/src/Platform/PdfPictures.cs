using System.Collections.Generic;

namespace Bramenex.Client.Platform;

/// <summary>
/// PDF pages rasterized as PNGs, ready to attach, with the number of pages
/// the document has.
/// </summary>
public sealed record PdfPictures(IReadOnlyList<byte[]> Pages, int PageCount);

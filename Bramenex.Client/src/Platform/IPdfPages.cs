namespace Bramenex.Client.Platform;

/// <summary>Page pictures from a PDF, for platforms whose web view has no PDF viewer.</summary>
public interface IPdfPages
{
    /// <summary>
    /// maxPages caps how many pages get pictured, however long the PDF is.
    /// </summary>
    Task<PdfPictures> RenderAsync(string path, int maxPages, int width, CancellationToken ct = default);
}

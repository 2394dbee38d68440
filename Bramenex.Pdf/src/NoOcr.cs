namespace Bramenex.Pdf;

/// <summary>
/// A recognizer that never comes up. Every open yields no session, so pages without a
/// text layer are reported with whatever text they carry and never marked as recognized.
/// </summary>
public sealed class NoOcr : IPageOcr
{
    /// <summary>
    /// Stateless, so one shared instance serves every caller.
    /// </summary>
    public static readonly NoOcr Instance = new();

    public IOcrSession? Open(ReadOnlyMemory<byte> pdf) => null;
}

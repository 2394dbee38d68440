/*
 * Glossary term records and an add result carrying its term under either of two properties.
 */
namespace Bramenex.Client.Wire.Bodies;

public sealed record GlossaryTerm(
    Guid Id, string Entry, IReadOnlyList<string> Reading,
    string? Note = null, string? MeaningSource = null);

public sealed record GlossaryAdded(GlossaryTerm? Term = null, GlossaryTerm? Entry = null) {
    /// <summary>
    /// Term wins when both are set; null when neither is.
    /// </summary>
    public GlossaryTerm? Row => Term ?? Entry;
}

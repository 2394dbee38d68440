namespace Bramenex.Client.Chats;

/// <summary>One rung of the effort popover.</summary>
public sealed record EffortLevel(string Value, string Title, string Detail);

/// <summary>The rungs on offer; the empty value is the one without an effort field of its own.</summary>
public static class EffortLevels
{
    /// <summary>
    /// An unknown value falls back to the first rung, the empty Standard one.
    /// </summary>
    public static EffortLevel Of(string value)
        => All.FirstOrDefault(l => l.Value == value) ?? All[0];

    /// <summary>
    /// Listed in popover order; the first entry must stay the fallback.
    /// </summary>
    public static IReadOnlyList<EffortLevel> All { get; } =
    [
        new EffortLevel("", ChatTexts.Effort_Standard, ChatTexts.Effort_StandardDetail),
        new EffortLevel("low", ChatTexts.Effort_Low, ChatTexts.Effort_LowDetail),
        new EffortLevel("medium", ChatTexts.Effort_Medium, ChatTexts.Effort_MediumDetail),
        new EffortLevel("high", ChatTexts.Effort_High, ChatTexts.Effort_HighDetail)
    ];
}

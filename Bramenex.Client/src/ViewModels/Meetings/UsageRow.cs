using Bramenex.Client.Meetings;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// One model run of a meeting, as the usage list shows it.
/// Failed, when set, is appended to the name.
/// </summary>
public sealed record UsageRow(string Step, string Model, string? ModelId, string Tokens, string Duration,
                              string? Failed, string At)
{
    /// <summary>
    /// With Failed set to "timeout", the name ends in ", timeout"; null adds nothing.
    /// </summary>
    public string Name => MeetingTexts.Format(Texts.Usage_RowFormat, Step, Model, Tokens, Duration)
        + (Failed == null ? "" : $", {Failed}");
}

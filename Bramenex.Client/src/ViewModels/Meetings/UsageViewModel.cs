using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;
using Bramenex.Client.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// The token and duration accounting for a finished meeting: one row per recorded model
/// call (<see cref="UsageEntry"/>). A read-only heading over a grid, with a close button
/// beneath. The screen shows what it holds at once and refreshes once when it opens.
/// </summary>
public sealed partial class UsageViewModel : ObservableObject
{
    private readonly MeetingContext ctx;
    private readonly string id;
    private readonly Action close;

    public UsageViewModel(MeetingContext ctx, string id, Action close)
    {
        this.ctx = ctx;
        this.id = id;
        this.close = close;
        // The cached figures show at once; the quiet refresh that follows redraws them once it
        // lands.
        Refresh();
        Loading = ReloadAsync();
    }

    /// <summary>The one quiet refresh started when the screen opens.</summary>
    public Task Loading { get; }

    public string Heading => Texts.Meeting_Usage;
    public string StepHeader => Texts.Usage_Step;
    public string ModelHeader => Texts.Usage_Model;
    public string TokensHeader => Texts.Usage_Tokens;
    public string DurationHeader => Texts.Usage_Duration;
    public string EmptyText => Texts.Usage_Empty;
    public string CloseText => Texts.Common_Finish;

    /// <summary>The per-call rows, in the order the walk ran them.</summary>
    [ObservableProperty] public partial IReadOnlyList<UsageRow> Rows { get; private set; } = [];

    /// <summary>The accumulated total - empty while no call has reported usage.</summary>
    [ObservableProperty] public partial string SumText { get; private set; } = "";

    /// <summary>Whether any call was recorded - the empty hint otherwise.</summary>
    [ObservableProperty] public partial bool HasUsage { get; private set; }

    [RelayCommand]
    private void Close() => close();

    private async Task ReloadAsync()
    {
        await ctx.Model.RefreshQuietAsync(id);
        Refresh();
    }

    private void Refresh()
    {
        // An unknown meeting reads as no usage: no rows, HasUsage false and an empty sum.
        var usage = ctx.Model.Full(id)?.Usage ?? [];
        HasUsage = usage.Count > 0;
        // Rows keep the order of the meeting's usage list, one per entry, with failed calls
        // included.
        Rows = usage.Select(Row).ToList();
        // The sum shows only when some call reported tokens, and a missing count adds as zero. For
        // example, inputs 100, none and 50 sum to 150.
        SumText = usage.Any(e => e.HasTokens)
            ? MeetingTexts.Format(Texts.Usage_Sum,
                MeetingTexts.UsageTokens(
                    usage.Any(e => e.HasTokens) ? usage.Sum(e => e.InputTokens ?? 0) : null,
                    usage.Any(e => e.HasTokens) ? usage.Sum(e => e.OutputTokens ?? 0) : null))
            : "";
    }

    /// <summary>One row's figures - the failed line only where the call failed.</summary>
    private static UsageRow Row(UsageEntry e) => new(
        MeetingTexts.UsageStep(e.Step),
        ChatRules.ModelName(e.Model, []),
        e.Model,
        MeetingTexts.UsageTokens(e),
        MeetingTexts.UsageDuration(e.Ms),
        e.Failed ? Texts.Usage_Failed : null,
        e.At);
}

using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Bramenex.Client.Meetings;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// Fields and summary (left) and transcript (right). Each item posts its own edits; export
/// waits until no edit is left unsent.
/// </summary>
public sealed partial class ReviewViewModel : MeetingColumnsViewModel
{
    public ReviewViewModel(MeetingContext ctx, Wire.Meeting m) : base(ctx, m)
    {
        // Fields are built before Summary. Recounts the items ask for meanwhile are skipped until
        // both exist.
        Fields = [.. m.Fields.Select(f => new FieldItemViewModel(this, f))];
        Summary = new SummaryItemViewModel(this, m);
        // Seeded once both exist. ItemChanged relies on Unsent being non-null from here on.
        Unsent = UnsentNow();
    }

    /// <summary>The field cards of the left column.</summary>
    [ObservableProperty] public partial IReadOnlyList<FieldItemViewModel>? Fields { get; private set; }

    /// <summary>The summary's card, beside the fields.</summary>
    public SummaryItemViewModel? Summary { get; }

    /// <summary>No field has a value and none is being edited — the trigger for the notice
    /// that says so.</summary>
    public bool NothingFilled => Fields is { Count: > 0 } fs && !fs.Any(f => f.Filled);

    public string NothingFilledText => Texts.Review_NothingFilled;

    public string TranscriptFollowsText => Texts.Review_TranscriptFollows;

    /// <summary>Ids of items whose card shows text the server doesn't hold. The export panel
    /// names them.</summary>
    public IReadOnlySet<string>? Unsent { get; private set; }

    /// <summary>Don't export while there's an edit you haven't sent.</summary>
    protected override bool Ready => Unsent?.Count == 0;

    /// <summary>Message for the export panel: send or discard pending edits first, or the folder
    /// the export goes into. <c>null</c> hides it.</summary>
    public string? ExportHint =>
        Unsent?.Count > 0
            ? Texts.Review_Unsent
            : HasFolder
                ? MeetingTexts.Format(Texts.Review_ExportsInto, Ctx.State.MeetingSettings.Folder)
                : null;

    /// <summary>The ids of the dirty items. The summary counts only when it is written into the
    /// document.</summary>
    private HashSet<string> UnsentNow()
    {
        var ids = (Fields ?? [])
            .Where(f => f.Dirty)
            .Select(f => f.Id)
            .ToHashSet();
        // A summary kept out of the document doesn't block export, even when its draft differs.
        if (Summary is { InDocument: true, Dirty: true })
            ids.Add(Summary.Id);
        return ids;
    }

    /// <summary>An item's card changed — recount. The items can ask while they are being built,
    /// before both fields and summary exist; that is skipped.</summary>
    internal void ItemChanged()
    {
        if (Fields is null || Summary is null) return;
        var ids = UnsentNow();
        // Runs on every keystroke. Export is only re-announced when the set of unsent ids actually
        // changes.
        if (ids.SetEquals(Unsent!)) return;
        Unsent = ids;
        OnExportChanged();
    }

    protected override void OnExportStateChanged()
    {
        OnPropertyChanged(nameof(ExportHint));
    }

    protected override void OnSelectionChanged()
    {
        // Every item's IsSelected depends on the selection.
        foreach (var f in Fields ?? [])
            f.Refresh();
        Summary?.Refresh();
    }

    public override void Update(Wire.Meeting m)
    {
        // Same fields in the same order: refresh the items in place.
        if (m.Fields.Select(f => f.Id).SequenceEqual(Fields!.Select(f => f.Id)))
        {
            for (var i = 0; i < m.Fields.Count; i++)
                Fields![i].Take(m.Fields[i]);
        }
        else
        {
            // Otherwise keep the items whose ids survive and build the new ones.
            var kept = Fields!.ToDictionary(f => f.Id);
            // Items whose id is gone are dropped along with their drafts. Ids must be unique, or
            // ToDictionary throws.
            Fields = [.. m.Fields.Select(f =>
            {
                if (!kept.TryGetValue(f.Id, out var item))
                    return new FieldItemViewModel(this, f);
                item.Take(f);
                return item;
            })];
        }

        // Recounted unconditionally afterwards. A changed field set alters the unsent ids without
        // any draft changing.
        Summary!.Take(m);
        base.Update(m);

        Unsent = UnsentNow();
        OnExportChanged();
        OnPropertyChanged(nameof(NothingFilled));
    }
}

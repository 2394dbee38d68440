using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// One row of the left column: a meeting field or the summary. The card shows the value, can be
/// opened for editing, commits what you typed, and cancels back to the server's value.
///
/// <para><b>Nothing the model says tears up what you're typing.</b> The card carries the server's
/// value (<see cref="Value"/>) and what you typed (<see cref="Draft"/>) separately. When a reply
/// lands mid-typing and changes <i>this field</i>, the server's value is adopted and the draft
/// stays. You're then asked which one you meant (<see cref="Dirty"/> / <see cref="Conflict"/>, and
/// <see cref="TakeChange"/> takes the changed value instead). A field you weren't touching is
/// adopted quietly. Either way nothing posts until you say so.</para>
/// </summary>
public abstract partial class ReviewItemViewModel : ObservableObject
{
    /// <summary>
    /// Raw "value moved under you" flag. Conflict only reports it while the draft still differs, so
    /// it can stay set after a draft is brought back into line.
    /// </summary>
    private bool _conflict;

    /// <param name="id">Wire id — <c>summary</c> or a field's taxonomy id.</param>
    protected ReviewItemViewModel(ReviewViewModel review, string id)
    {
        Review = review;
        Id = id;
        // Starts empty, like Draft. A first snapshot with text is adopted while nothing counts as
        // typed, so the draft follows it instead of raising a conflict.
        Value = "";
    }

    protected ReviewViewModel Review { get; }

    /// <summary>Wire id — <c>summary</c> or a field's taxonomy id.</summary>
    public string Id { get; }

    /// <summary>The field's name, as shown.</summary>
    public abstract string Title { get; }

    /// <summary>What the card shows.</summary>
    public abstract string Shown { get; }

    /// <summary>Whether the card can be edited by typing.</summary>
    public abstract bool Editable { get; }

    /// <summary>
    /// What the server holds for this item. Typing changes <see cref="Draft"/> only;
    /// <see cref="Commit"/> sends it, and choosing an option goes through <see cref="Send"/>.
    /// </summary>
    public string Value { get; protected set; }

    /// <summary>What's in the box — not what's posted. Differs from <see cref="Value"/> while typing.</summary>
    [ObservableProperty] public partial string Draft { get; set; } = "";

    [ObservableProperty] public partial bool Editing { get; set; }

    /// <summary>
    /// A reply arrived while you were typing and changed <i>this</i> field's value. The draft
    /// stands, and this stays until your draft is brought into line with the server (you sent it,
    /// or <see cref="TakeChange"/>).
    /// </summary>
    public bool Conflict => _conflict && Dirty;

    /// <summary>What the changed-meanwhile bar says.</summary>
    public string ConflictText => Texts.Review_ChangedMeanwhile;

    /// <summary>The bar's offer — takes the server's value instead of your draft.</summary>
    public string TakeChangeText => Texts.Review_TakeChange;

    /// <summary>The draft in its wire form — CR LF turned into LF, and trimmed.</summary>
    private string Typed => Draft.Replace("\r\n", "\n").Trim();

    /// <summary>You typed something different from what the server holds.</summary>
    public bool Dirty => Typed != Value;

    /// <summary>This item is the review's selected one.</summary>
    public bool IsSelected => Review.Selected == Id;

    /// <summary>A multi-line card — the summary; fields stay single-line.</summary>
    public virtual bool Multiline => false;

    /// <summary>The card can be opened for editing: it is editable and not already being edited.</summary>
    public bool CanEdit => Editable && !Editing;

    /// <summary>
    /// The field's options, each sending its value when chosen. Empty for the summary and
    /// free-text fields.
    /// </summary>
    public virtual IReadOnlyList<FieldChoice> Choices => [];
    public bool HasChoices => Choices.Count > 0;

    /// <summary>Accessible name and hint for the edit action.</summary>
    public string EditText => Texts.Review_Edit;
    public string EditHint => MeetingTexts.Format(Texts.Review_EditHint, Title);

    [RelayCommand] private void Select() => Review.Selected = Id;

    [RelayCommand]
    private void Edit()
    {
        // Choice-only fields can't open the editor, even if the command is invoked anyway.
        if (!Editable) return;
        Review.Selected = Id;
        Editing = true;
        // The selection moved as well, so refresh everything bound to this item.
        Refresh();
    }

    [RelayCommand]
    private async Task Commit()
    {
        // Only a draft that differs from Value posts, and it posts in wire form. Value itself
        // isn't changed here, so the item stays dirty until the snapshot comes back. If Send
        // throws, the card stays open with the draft intact.
        if (Dirty) await Send(Typed);
        Editing = false;
        Refresh();
    }

    [RelayCommand]
    private void Cancel()
    {
        // Going through Draft runs OnDraftChanged, which clears the conflict and recounts unsent
        // items.
        Draft = Value;
        Editing = false;
        Refresh();
    }

    /// <summary>Takes the server's value in place of your draft. Nothing is posted.</summary>
    [RelayCommand] private void TakeChange() => Draft = Value;

    /// <summary>
    /// The server's value for this item. If you hadn't typed anything (or typed the same thing),
    /// the draft follows it. Otherwise your draft stands and <see cref="Conflict"/> says the value
    /// moved; <see cref="Send"/> is the only thing that changes what's on the server.
    /// </summary>
    protected void Take(string value)
    {
        // Both are read before Value is overwritten, because Dirty compares against Value. With
        // Value "a", draft "b" and new value "c", wasDraft is true and "b" ≠ "c", so the draft
        // stays and a conflict is flagged.
        var adopted = value != Value;
        var wasDraft = Dirty;
        Value = value;
        if (adopted)
        {
            // Taking value rather than keeping Draft also normalises the box. A typed "x\r\n"
            // becomes "x" once the server holds "x".
            if (!wasDraft || Typed == value)
            {
                // Nothing typed, or what you'd typed is the new value — the draft follows.
                Draft = value;
            }
            else
            {
                _conflict = true;
            }
        }

        // The new Value may now equal what was typed, for example the server echoing your own
        // commit. A stale conflict is dropped then.
        if (!Dirty) _conflict = false;

        Refresh();
    }

    /// <summary>Re-raises every property, for changes this item doesn't own (the selection, the
    /// field behind it).</summary>
    public void Refresh() => OnPropertyChanged(string.Empty);

    /// <summary>
    /// Conflict depends on Draft, but the toolkit only raises Draft, so it's raised by hand.
    /// </summary>
    partial void OnDraftChanged(string value)
    {
        if (!Dirty) _conflict = false;
        OnPropertyChanged(nameof(Conflict));

        // The review recounts unsent items on every keystroke, so the export panel follows at once.
        Review.ItemChanged();
    }

    /// <summary>Posts the value; the server's answer comes back as a new snapshot.</summary>
    protected abstract Task Send(string value);
}

/// <summary>A meeting field. Single-line text, or a picker when the field has choices.</summary>
public sealed class FieldItemViewModel : ReviewItemViewModel
{
    private Wire.MeetingField _field;
    private IReadOnlyList<FieldChoice> _choices = [];

    public FieldItemViewModel(ReviewViewModel review, Wire.MeetingField f) : base(review, f.Id)
    {
        _field = f;
        // Runs during construction. The review's ItemChanged skips the recount while Fields or
        // Summary is still null.
        Take(f);
    }

    public override string Title => MeetingRules.Title(_field);
    public override string Shown => MeetingRules.Shown(_field);
    /// <summary>
    /// Only "text" fields are typed into. Other kinds go through Choices.
    /// </summary>
    public override bool Editable => _field.Kind == "text";
    /// <summary>
    /// An open editor counts as filled even when empty, so the nothing-filled notice doesn't show
    /// while someone starts typing.
    /// </summary>
    public bool Filled => Value.Length > 0 || Editing;

    public override IReadOnlyList<FieldChoice> Choices => _choices;

    /// <summary>Refreshes from a snapshot — called per field by index when the field set is
    /// unchanged, and by id when it changed between snapshots.</summary>
    public void Take(Wire.MeetingField f)
    {
        _field = f;
        // Rebuilt on every snapshot so the marked choice tracks the server. Item1 is what's posted
        // and compared with the field's value. A chosen option posts directly and never touches
        // Draft.
        _choices = MeetingRules.Choices(f)
                       .Select(c => new FieldChoice(c.Item2, c.Item1 == f.Value,
                           new AsyncRelayCommand(() => Send(c.Item1))))
                       .ToList();
        Take(f.Value);
    }

    protected override Task Send(string value) => Review.Model.SetFieldAsync(Review.Id, Id, value);
}

/// <summary>The meeting's summary — one item beside the fields, seeded from the snapshot.</summary>
public sealed class SummaryItemViewModel : ReviewItemViewModel
{
    public SummaryItemViewModel(ReviewViewModel review, Wire.Meeting m) : base(review, "summary")
    {
        Take(m);
    }

    /// <summary>The summary is written <i>into</i> the document.</summary>
    public bool InDocument { get; private set; }

    public override string Title => Texts.Review_Summary;
    /// <summary>
    /// Shows placeholder text when the summary is empty. Value stays "".
    /// </summary>
    public override string Shown => Value is { Length: > 0 } v ? v : Texts.Review_Empty;
    public override bool Editable => true;
    public override bool Multiline => true;

    /// <summary>Refreshes from a snapshot.</summary>
    public void Take(Wire.Meeting m)
    {
        // Set before Take, because Take changes Draft, and the recount it triggers reads
        // InDocument.
        InDocument = MeetingRules.SummaryInDocument(m);
        Take(m.Summary.Text);
    }

    protected override Task Send(string value) => Review.Model.SetSummaryAsync(Review.Id, value);
}

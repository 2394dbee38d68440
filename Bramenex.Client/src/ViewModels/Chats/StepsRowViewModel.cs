/*
 * Builds one transcript row for a run of thinking and tool-call steps. The constructor follows
 * each message item: a ToolCalls change rebuilds the row, and a Thinking change goes to Thought.
 * Build is where all shown state is worked out (label, help, parts, notes, concerns and
 * approvals). It then raises a whole-object change and calls Announce. Whether the row is open is
 * kept in transcript.OpenSteps under the row id, so it outlasts replaced rows. ChatKeeps carries
 * memory note view models and the last announcement across rebuilds. Dispose calls Unfollow, the
 * counterpart of the Follow calls made here.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Chats;

// A run between the agent's texts: one toggle row summarising what it did,
// the steps inside it while open, and an answer row wherever a step asks the
// person to allow it.
public sealed partial class StepsRowViewModel : ChatRowViewModel
{
    private readonly ChatContext ctx;
    private readonly string chatId;
    private readonly IReadOnlyList<StepRef> refs;
    private readonly IReadOnlyList<MessageItem> items;
    private readonly ChatTranscript transcript;
    private readonly ChatKeeps keeps;
    private bool live;

    public StepsRowViewModel(
        ChatContext ctx, string chatId, TranscriptRow.Steps row,
        IReadOnlyList<MessageItem> items, ChatTranscript transcript,
        ChatKeeps? keeps = null)
        : base(row.Id)
    {
        this.ctx = ctx;
        // Without shared keeps, notes and the last announcement last only as long as this row.
        this.keeps = keeps ?? new ChatKeeps(ctx);
        this.chatId = chatId;
        refs = row.Refs;
        this.items = items;
        this.transcript = transcript;
        foreach (var item in items)
        {
            Follow(item, name =>
            {
                if (name == nameof(MessageItem.ToolCalls)) Build();
                else if (name == nameof(MessageItem.Thinking)) Thought(item);
            });
        }
        Build();
    }

    // A thought that refreshed in place is rewritten on the spot; any other
    // change to the run rebuilds it.
    private void Thought(MessageItem item)
    {
        // A shut row holds no thought parts, so there is nothing to rewrite and nothing else a
        // thought changes.
        if (!IsOpen) return;
        if (!ChatRules.Blank(item.Thinking))
        {
            var note = Parts.OfType<ThinkingNoteViewModel>()
                .FirstOrDefault(n => n.MessageId == item.Id);
            if (note is not null)
            {
                note.Update(item.Thinking);
                return;
            }
        }
        // A blank thought, or one not yet among the parts, needs the full rebuild, which drops or
        // adds it.
        Build();
    }

    public override void Dispose() => Unfollow();

    // The tool calls this row ranges over, read only.
    public IReadOnlyList<StepRef> Refs => refs;

    // Rebuilds what the row shows from the state it already holds, so the
    // language changes on the open page.
    public void Refresh() => Build();

    // Rewrites the one-time notes in the state they now have.
    public void ShowNotes()
    {
        if (Notes.Count == 0) return;
        // Only the note whose call id matches the intro call may offer the one-time intro.
        var intro = ChatRules.IntroCall(transcript.Messages);
        foreach (var note in Notes)
            note.Update(ctx.State.Memory, note.CallId == intro);
    }

    public bool Live
    {
        get => live;
        set
        {
            // Setting the same value skips the rebuild and any repeat announcement.
            if (live == value) return;
            live = value;
            Build();
        }
    }

    public bool Asking { get; private set; }
    public bool Working => Live && !Asking;
    public bool HasSteps { get; private set; }
    public bool ShowWorkingMark => Live && !HasSteps;

    public bool IsOpen => transcript.OpenSteps.Contains(Id);

    public string AccessibleName => string.Format(ChatTexts.Steps_Accessible, Label);
    public string Hint => ChatTexts.Steps_Hint;

    /// <summary>
    /// A missing chat gives null, and null &gt; 0 is false, so the row counts as not a routine.
    /// </summary>
    private bool Routine => ctx.Model.Chat(chatId)?.RoutineId.Length > 0;

    public string Label { get; private set; } = "";
    public string Help { get; private set; } = "";
    public IReadOnlyList<object> Parts { get; private set; } =
        System.Array.Empty<object>();

    // Memory notes and approvals stand with the row even when it is shut.
    public IReadOnlyList<MemoryLineViewModel> Notes { get; private set; } =
        System.Array.Empty<MemoryLineViewModel>();
    public IReadOnlyList<ApprovalViewModel> Approvals { get; private set; } =
        System.Array.Empty<ApprovalViewModel>();

    public IReadOnlyList<string> Concerns { get; private set; } =
        System.Array.Empty<string>();

    [RelayCommand]
    private void Toggle()
    {
        // Remove returns false when the row was shut, and then the id is added, so one call flips
        // the state.
        if (!transcript.OpenSteps.Remove(Id)) transcript.OpenSteps.Add(Id);
        Build();
    }

    private void Build()
    {
        var connectors = ctx.State.Connectors;
        // Only Tools refs give calls, and a ref whose message is no longer in items gives none.
        var calls = refs.Where(r => r.Part == StepPart.Tools)
            .SelectMany(r => Item(r.MessageId)?.ToolCalls ?? System.Array.Empty<ToolCall>())
            .ToList();
        // Memory calls leave the label, asking, help, parts and approvals. They show only as Notes
        // and in Concerns.
        var ordinary = calls.Where(c => !ChatRules.IsMemoryLine(c)).ToList();
        var routine = Routine;
        Label = Live
            ? ChatRules.LiveLabel(ordinary, connectors)
            : ChatRules.Summary(ordinary, connectors, routine);
        Asking = ordinary.Any(c => c.Status == ToolCallStatus.Pending);
        // A run with only memory calls and no thinking has no steps, so while live it shows the
        // working mark.
        HasSteps = ordinary.Count > 0 || refs.Any(r => r.Part == StepPart.Thinking);
        // Lists the reasons of allowed checks, one per line, leaving out empty reasons; the list
        // stays empty while live.
        Help = Live
            ? ""
            : string.Join("\n", ordinary
                .Where(c => c.Check?.Allowed == true && c.Check.Reason.Length > 0)
                .Select(c => c.Check!.Reason));
        // keeps.Note hands back the same view model for a call id, so Busy, Error and the undone
        // mark survive rebuilds.
        Notes = calls.Where(ChatRules.IsMemoryLine).Select(keeps.Note).ToList();
        ShowNotes();
        var queued = ChatRules.Queued(ordinary);
        var parts = new List<object>();
        // Parts are filled only while open; a shut row shows none.
        if (IsOpen) foreach (var step in refs)
        {
            if (Item(step.MessageId) is not { } item) continue;
            if (step.Part == StepPart.Thinking)
            {
                if (!ChatRules.Blank(item.Thinking))
                {
                    // Only the last step's thought in a live run is live, so it stays unfolded
                    // with no toggle.
                    var live = Live && step == refs[^1];
                    parts.Add(new ThinkingNoteViewModel(item, live, transcript.OpenSteps));
                }
            }
            else parts.AddRange(item.ToolCalls
                .Where(c => !ChatRules.IsMemoryLine(c))
                .Select(c => new StepLineViewModel(
                    c, connectors, queued.Contains(c.Id), routine, transcript.OpenSteps)));
        }
        Parts = parts;
        // Concerns show only on a shut routine row, from denied calls whose check was not allowed.
        Concerns = !IsOpen & routine ? calls
            .Where(c => c.Status == ToolCallStatus.Denied)
            .Select(ConcernOf).OfType<string>().ToList()
            : new List<string>();
        // An approval is kept when its call is still equal, so a person's answer in progress is
        // not lost. A changed call gets a new view model.
        var old = Approvals.ToDictionary(a => a.CallId);
        Approvals = ordinary.Where(c => c.Status == ToolCallStatus.Pending)
            .Select(c => old.TryGetValue(c.Id, out var a) && a.Call == c
                ? a
                : new ApprovalViewModel(ctx, chatId, c))
            .ToList();
        OnPropertyChanged(string.Empty);
        Announce();
    }

    private void Announce()
    {
        if (!Live) return;
        // Speaks the waiting text while asking and the label otherwise. Text equal to the last
        // spoken one is skipped, and an empty label is recorded but not spoken.
        var spoken = Asking
            ? ChatTexts.Steps_WaitingAnnouncement
            : Label;
        if (spoken == keeps.SaidSteps) return;
        keeps.SaidSteps = spoken;
        if (spoken.Length > 0) ctx.Announcer.Announce(spoken, Asking);
    }

    private MessageItem? Item(string id) => items.FirstOrDefault(i => i.Id == id);

    /// <summary>
    /// Null unless a check said not allowed. The reason " slow " gives the concern text with
    /// "slow", and a blank reason gives the unsure text.
    /// </summary>
    public static string? ConcernOf(ToolCall c)
    {
        if (c.Check is not { Allowed: false }) return null;
        var reason = c.Check.Reason.Trim();
        return reason.Length > 0
            ? string.Format(ChatTexts.Check_Concern, reason)
            : ChatTexts.Check_Unsure;
    }
}

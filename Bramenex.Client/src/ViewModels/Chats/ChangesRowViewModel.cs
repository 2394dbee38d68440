using System;
using System.Collections.Generic;
using System.Linq;

using Bramenex.Client.Chats;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>
/// The meeting's changes. A meeting writes to the project board, so this is one row per change in
/// the turn. As the other rows, it reads live state rather than holding lines of its own.
/// </summary>
public sealed class ChangesRowViewModel : ChatRowViewModel
{
    private readonly IReadOnlyList<StepRef> refs;
    private readonly IReadOnlyList<MessageItem> items;
    private readonly Func<IReadOnlyList<MeetingField>> fields;
    private readonly Action<string> select;

    /// <summary>
    /// The meeting's changes, recomputed as the stream adds tool calls.
    /// </summary>
    public IReadOnlyList<ChangeLineViewModel> Changes { get; private set; }

    public ChangesRowViewModel(
        TranscriptRow.Steps row,
        IReadOnlyList<MessageItem> items,
        Func<IReadOnlyList<MeetingField>> fields,
        Action<string> select)
        : base(row.Id)
    {
        refs = row.Refs;
        this.items = items;
        this.fields = fields;
        this.select = select;
        foreach (var item in items)
            Follow(item, p =>
            {
                if (p == nameof(MessageItem.ToolCalls))
                    Refresh();
            });
        // Set without notice, since nothing can be bound before the constructor returns.
        Changes = Build();
    }

    public override void Dispose() => Unfollow();

    /// Where each change in this row came from, on the same terms as the other rows.
    public IReadOnlyList<StepRef> Refs => refs;

    /// <summary>
    /// The current change of each of this row's tool calls.
    /// </summary>
    public void Refresh()
    {
        // The list is replaced whole, so this single notice covers every change.
        Changes = Build();
        OnPropertyChanged(nameof(Changes));
    }

    /// <summary>
    /// Only Tools parts count, and a ref whose message is not in items adds nothing. fields() is
    /// read again for each tool call, so lines use the fields current at build time.
    /// </summary>
    private List<ChangeLineViewModel> Build() => refs
        .Where(r => r.Part == StepPart.Tools)
        .SelectMany(r => items.FirstOrDefault(i => i.Id == r.MessageId)?.ToolCalls ?? [])
        .Select(c => new ChangeLineViewModel(MeetingChatRules.Change(c, fields()), select))
        .ToList();
}

using System.Collections.Generic;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Chats;

// Client-life things the renderer keeps across rebuilds: the step
// said aloud and the memory notes, keyed by their call id.
public sealed class ChatKeeps
{
    private ChatContext ctx;
    private readonly Dictionary<string, MemoryLineViewModel> notes;

    public ChatKeeps(ChatContext ctx)
    {
        this.ctx = ctx;
        notes = new Dictionary<string, MemoryLineViewModel>();
        // Starts empty, so the first non-empty live label is always spoken.
        SaidSteps = "";
    }

    // The steps announcement last said, so rebuilds in between stay silent.
    public string SaidSteps { get; set; }

    /// <summary>
    /// Returns the same view model for a call id on every rebuild, so undo, busy and error state
    /// carry over. The first call object seen for an id is the one kept.
    /// </summary>
    public MemoryLineViewModel Note(ToolCall call)
    {
        if (!notes.TryGetValue(call.Id, out var note))
            notes[call.Id] = note = new MemoryLineViewModel(ctx, call);
        return note;
    }
}

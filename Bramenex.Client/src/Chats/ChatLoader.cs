using Bramenex.Client.Wire;

namespace Bramenex.Client.Chats;

/// <summary>
/// Which kinds of steps a message holds.
/// </summary>
/// <param name="Id">The message this outlines — its row key.</param>
/// <param name="Role">The message role.</param>
/// <param name="Thinking">Any `thinking` step.</param>
/// <param name="Text">Any `text` step.</param>
/// <param name="Tools">Any `tool_call` step.</param>
/// <param name="Wrote">Whether any words were written.</param>
public sealed record Outline(string Id, MessageRole Role, bool Thinking, bool Text, bool Tools, bool Wrote = false);

/// <summary>
/// Points at one step part of a message.
/// </summary>
public readonly record struct StepRef(string MessageId, StepPart Part);

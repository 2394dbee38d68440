namespace Bramenex.Client.Chats;

/// <summary>One change reported from a meeting action: its target, a description of it, and whether
/// it failed.</summary>
public sealed record MeetingChange(string Target, string Text, bool Failed);

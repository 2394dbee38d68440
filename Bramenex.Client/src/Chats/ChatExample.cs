namespace Bramenex.Client.Chats;

/// <summary>A one-click chip on an empty transcript: a label shown on the chip and the prompt it
/// expands to in the composer for review.</summary>
public sealed record ChatExample(string Label, string Text);

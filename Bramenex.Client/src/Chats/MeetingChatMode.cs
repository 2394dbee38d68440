namespace Bramenex.Client.Chats;

/// <summary>Where a person is in a meeting's editing conversation.</summary>
public enum MeetingChatMode { Change, Ask, Done }

namespace Bramenex.Client.Chats;

/// <summary>The preview a desktop looks for.</summary>
public enum PreviewKind { Text, Image, Pdf, Page, Office, None }

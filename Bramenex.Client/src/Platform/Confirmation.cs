namespace Bramenex.Client.Platform;

/// <summary>
/// An ask before something goes: two buttons, said in words.
///
/// CancelText is where the button says something that is not "Cancel".
/// </summary>
public sealed record Confirmation(
    string Title, string Message, string ConfirmText, bool Destructive = true,
    bool CanCancel = true, string CancelText = null);

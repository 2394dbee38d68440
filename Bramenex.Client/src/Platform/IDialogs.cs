namespace Bramenex.Client.Platform;

/// <summary>The host's own dialogs: consent prompts, and a prompt for a line of text.</summary>
public interface IDialogs
{
    Task<bool> ConfirmAsync(Confirmation confirmation);
    /// <summary>
    /// The result is nullable, so a caller must handle getting no text back.
    /// </summary>
    Task<string?> PromptAsync(string title, string label, string text, string confirmText);
}

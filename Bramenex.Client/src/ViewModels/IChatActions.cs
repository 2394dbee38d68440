namespace Bramenex.Client.ViewModels;

/// <summary>
/// The three destructive things you can do to a whole chat. Lives in the chat row's
/// dots menu since the chat header went.
/// </summary>
public interface IChatActions
{
    /// <summary>Asks for a new name, then renames.</summary>
    Task RenameAsync(string chatId);

    /// <summary>Confirms, then removes the chat and everything in it.</summary>
    Task DeleteAsync(string chatId);

    /// <summary>Flips the chat between archived and live.</summary>
    Task ArchiveAsync(string chatId, bool on);

    /// <summary>
    /// Four captions for three actions: ArchiveText and RestoreText both label ArchiveAsync, one
    /// for each value of on.
    /// </summary>
    string RenameText { get; }
    string DeleteText { get; }
    string ArchiveText { get; }
    string RestoreText { get; }
}

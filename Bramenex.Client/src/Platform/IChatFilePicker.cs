namespace Bramenex.Client.Platform;

/// <summary>What gets a file into a chat: take one, or take a copy out.</summary>
public interface IChatFilePicker
{
    /// <summary>Any number of files; empty if the person backed out.</summary>
    Task<IReadOnlyList<string>> OpenFilesAsync(string title);

    /// <summary>Where to save a copy. <paramref name="startIn"/> opens the picker there instead.</summary>
    Task<string?> SaveCopyAsync(string title, string suggestedName, string? startIn = null);
}

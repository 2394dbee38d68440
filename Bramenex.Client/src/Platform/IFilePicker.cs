namespace Bramenex.Client.Platform;

/// <summary>The native file pickers.</summary>
public interface IFilePicker
{
    /// <summary>
    /// Every picker here returns a nullable path, so each caller must handle a null.
    /// </summary>
    Task<string?> OpenDocxAsync(string title);
    Task<string?> SaveDocxAsync(string title, string suggestedName);

    /// <summary>A skill's packaged file: <c>.coworkskill</c>, with Markdown still offered.</summary>
    Task<string?> OpenSkillAsync(string title);

    /// <summary>A folder to search for skills, rooted at <paramref name="startIn"/> when there is one.</summary>
    Task<string?> PickFolderAsync(string title, string? startIn = null);
}

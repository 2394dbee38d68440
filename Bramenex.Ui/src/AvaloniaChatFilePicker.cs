using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Bramenex.Client;
using Bramenex.Client.Platform;

namespace Bramenex.Ui;

/// <summary>The chat's single upload control, opening the native picker in the same storage provider every
/// other dialog in the application uses.</summary>
public sealed class AvaloniaChatFilePicker : IChatFilePicker
{
    public async Task<IReadOnlyList<string>> OpenFilesAsync(string title)
    {
        // No main window gives an empty list, the same as cancelling.
        if (Storage is not { } storage) return [];

        // No file type filter, so any file can be picked.
        var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = true,
        });
        // Items without a local path are dropped, so the result can be shorter than the selection,
        // or empty.
        return [.. files.Select(f => f.TryGetLocalPath()).OfType<string>()];
    }

    /// <summary>Save dialog for a file the model generated: like <see cref="AvaloniaFilePicker.SaveDocxAsync"/>
    /// but the extension and filter follow the file itself, the folder the listing opened at is a suggestion
    /// the user can walk away from, and an overwrite — unlike a document — asks before clobbering.</summary>
    public async Task<string?> SaveCopyAsync(string title, string suggestedName, string? startIn = null)
    {
        if (Storage is not { } storage) return null;

        //suggestion only — an unavailable one is ignored and the picker opens where it always opens
        var folder = startIn is { Length: > 0 } p && await Task.Run(() => Directory.Exists(p))
            ? await storage.TryGetFolderFromPathAsync(p)
            : null;
        // Example: "report.tar.gz" gives "gz". A name without an extension gives "", and then
        // neither a default extension nor a filter is set.
        var extension = Path.GetExtension(suggestedName).TrimStart('.');
        var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedName,
            SuggestedStartLocation = folder,
            DefaultExtension = extension.Length > 0 ? extension : null,
            FileTypeChoices = extension.Length > 0
                ? new[] { new FilePickerFileType("." + extension) { Patterns = ["*." + extension] } }
                : null,
            ShowOverwritePrompt = true,
        });
        // Null when the user cancels or the chosen file has no local path.
        return file?.TryGetLocalPath();
    }

    /// <summary>The storage provider of the main window.</summary>
    private static IStorageProvider? Storage
        => (Avalonia.Application.Current?.ApplicationLifetime
                as IClassicDesktopStyleApplicationLifetime)?.MainWindow?.StorageProvider;
}

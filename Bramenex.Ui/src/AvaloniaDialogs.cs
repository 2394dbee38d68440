using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Bramenex.Client;
using Bramenex.Client.Platform;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui;

/// <summary>Dialogs on Avalonia. The only place that names these APIs.</summary>
public sealed class AvaloniaDialogs : IDialogs
{
    public async Task<bool> ConfirmAsync(Confirmation c)
    {
        // A destructive confirmation makes Close the default, so Enter does not confirm it. A null
        // close text hides the cancel button when cancelling is not allowed.
        var dialog = new FAContentDialog ()
        {
            Title = c.Title,
            Content = new TextBlock { Text = c.Message, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
            PrimaryButtonText = c.ConfirmText,
            CloseButtonText = c.CanCancel ? c.CancelText ?? Texts.Common_Cancel : null,
            DefaultButton = c.Destructive ? FAContentDialogButton.Close : FAContentDialogButton.Primary,
        };
        // Anything but the primary button, including dismissal, counts as declined.
        return await dialog.ShowAsync() == FAContentDialogResult.Primary;
    }

    public async Task<string?> PromptAsync(string title, string label, string text, string confirmText)
    {
        var box = new TextBox { Text = text, Watermark = label, MinWidth = 320 };
        var dialog = new FAContentDialog
        {
            Title = title,
            Content = new StackPanel { Spacing = 8, Children = { new TextBlock { Text = label }, box } },
            PrimaryButtonText = confirmText,
            CloseButtonText = Texts.Common_Cancel,
            DefaultButton = FAContentDialogButton.Primary,
        };

        // Each edit disables the primary button while the text is blank or whitespace.
        box.TextChanged += (_, _) => dialog.IsPrimaryButtonEnabled = !string.IsNullOrWhiteSpace(box.Text);
        // Focus and selection wait for Opened, when the box is in the visual tree; selecting all
        // lets typing replace the suggested text.
        dialog.Opened += (_, _) =>
        {
            box.Focus ();
            box.SelectAll();
        };

        // Confirming returns the trimmed text, cancelling returns null, so callers tell the two
        // apart by null.
        return await dialog.ShowAsync() == FAContentDialogResult.Primary ? box.Text?.Trim() : null;
    }
}

/// <summary>Open and save dialogs for .docx, driven from the main window's storage provider.</summary>
public sealed class AvaloniaFilePicker : IFilePicker
{
    /// <summary>The main window's storage provider — what file dialogs are driven from. Null only before
    /// the lifetime has started, which no caller can be.</summary>
    private static IStorageProvider? Storage
        => (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow?.StorageProvider;

    public async Task<string?> OpenDocxAsync(string title)
    {
        // No main window means no dialog; callers get null, as if cancelled.
        if (Storage is not { } storage) return null;

        var picked = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title      = title,
            AllowMultiple = false,
            FileTypeFilter = [Docx],
        });
        // TryGetLocalPath gives null for an item without a local path, which reads the same as no
        // choice.
        return picked.Count > 0 ? picked[0].TryGetLocalPath() : null;
    }

    /// <summary>Open dialog for a skill upload: a file, because installing never modifies the source.</summary>
    public async Task<string?> OpenSkillAsync(string title)
    {
        if (Storage is not { } storage) return null;

        var picked = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = [Skill],
        });
        return picked.Count > 0 ? picked[0].TryGetLocalPath() : null;
    }

    /// <summary>A folder, opened at the requested location when that still exists — the new-project dialog's
    /// own folder is the usual start, so repeating the dialog stays where the work is.</summary>
    public async Task<string?> PickFolderAsync(string title, string? startIn = null)
    {
        if (Storage is not { } storage) return null;

        // Only a non-empty path to an existing folder is offered as the start; otherwise the
        // picker opens at its default.
        var suggested = startIn is { Length: > 0 } p && Directory.Exists(p)
            ? await storage.TryGetFolderFromPathAsync(p)
            : null;
        var picked = await storage.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = suggested,
        });
        return picked.Count > 0 ? picked[0].TryGetLocalPath() : null;
    }

    public async Task<string?> SaveDocxAsync(string title, string suggestedName)
    {
        if (Storage is not { } storage) return null;

        // With the overwrite prompt off, choosing an existing file returns its path without
        // asking.
        var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title             = title,
            SuggestedFileName = suggestedName,
            DefaultExtension  = "docx",
            FileTypeChoices   = [Docx],
            ShowOverwritePrompt = false,
        });
        return file?.TryGetLocalPath();
    }

    /// <summary>
    /// The name is the filter label shown in the picker; the MIME type serves platforms that filter
    /// by type rather than by pattern.
    /// </summary>
    private static readonly FilePickerFileType Docx = new("Word-Dokument")
    {
        Patterns = ["*.docx"],
        MimeTypes = ["application/vnd.openxmlformats-officedocument.wordprocessingml.document"],
    };

    /// <summary>What an admin uploads: the same .md a developer writes or ClawHub serves, or the zip a
    /// browser hands over for its folder upload.</summary>
    private static readonly FilePickerFileType Skill = new("Skill")
    {
        Patterns = ["*.md", "*.zip"],
    };
}

/*
 * Handles clipboard paste into the composer's text box and keeps the model menu flyout in step
 * with the bound view model. A paste is taken over only when the DataContext is a
 * ComposerViewModel that accepts attachments. It then tries local files first, then text, then a
 * bitmap that is shrunk until its encoding fits the size ceiling. The view model's PropertyChanged
 * subscription moves to each new DataContext, and any change that disables model switching closes
 * an open menu.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using Bramenex.Client.ViewModels.Chats;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class ComposerView : UserControl
{
    // Same ceiling the engine applies; a resized paste has to clear it too.
    private const long MaxImageBytes = 5L << 20;

    /// <summary>
    /// Starts completed and is replaced by each intercepted paste, so a caller can await the most
    /// recent one.
    /// </summary>
    internal Task Pasting { get; private set; } = Task.CompletedTask;

    private readonly TextBox box;
    private Flyout? modelMenu;
    private ComposerViewModel? vm;

    public ComposerView()
    {
        AvaloniaXamlLoader.Load(this);
        // The menu is wired only if the button's flyout is a Flyout with Control content;
        // otherwise modelMenu stays null and OnChanged never hides anything.
        if ((this.FindControl<Button>("ModelButton")
                ?? throw new InvalidOperationException("ModelButton")).Flyout is Flyout flyout
            && flyout.Content is Control content)
        {
            content.AddHandler(Button.ClickEvent, (_, _) => flyout.Hide(),
                RoutingStrategies.Bubble);
            modelMenu = flyout;
        }
        box = this.FindControl<TextBox>("Box") ?? throw new InvalidOperationException("Box");
        box.PastingFromClipboard += OnPasting;
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Detaching from the previous view model first stops it from still driving this view after
        // the swap.
        if (vm is not null)
        {
            vm.PropertyChanged -= OnChanged;
        }
        vm = DataContext as ComposerViewModel;
        if (vm is not null)
        {
            vm.PropertyChanged += OnChanged;
        }
    }

    // A stream ending closes an open menu: effort set mid-flight would show one value while
    // the engine replays another, and the reopened state is the truth either way.
    private void OnChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // This runs on every property change, not only CanChangeModel, so any notification while
        // switching is disabled closes the menu.
        if (vm is { CanChangeModel: false } && modelMenu is { IsOpen: true })
        {
            modelMenu.Hide();
        }
    }

    private void OnPasting(object? sender, RoutedEventArgs e)
    {
        // Returning without setting Handled lets the TextBox run its own paste.
        if (DataContext is not ComposerViewModel composer
            || !composer.CanAttach
            || TopLevel.GetTopLevel(this)?.Clipboard is not { } clipboard)
        {
            return;
        }
        e.Handled = true;
        Pasting = Paste(composer, clipboard);
    }

    private async Task Paste(ComposerViewModel composer, IClipboard clipboard)
    {
        // Any exception is swallowed, so a failed paste does nothing and the Pasting task still
        // completes normally.
        try
        {
            var paths = (await clipboard.TryGetFilesAsync())?
                .Select(f => f.TryGetLocalPath())
                .OfType<string>()
                .ToList() ?? [];
            if (paths.Count > 0)
            {
                await composer.AddFiles(paths);
                return;
            }
            // Text replaces the current selection, or is inserted at the caret when nothing is
            // selected.
            if (await clipboard.TryGetTextAsync() is { Length: > 0 } text)
            {
                box.SelectedText = text;
                return;
            }
            // Png never disposes its input, so this using releases the clipboard bitmap.
            using var bitmap = await clipboard.TryGetBitmapAsync();
            if (bitmap is not null && Png(bitmap) is { } bytes)
            {
                composer.AddPastedImage(bytes);
            }
        }
        catch (Exception)
        {
        }
    }

    // Clipboards carry arbitrarily large bitmaps; shrink until the file clears the attach
    // ceiling rather than failing a capture that is an ordinary screenshot in size terms.
    internal static byte[]? Png(Bitmap bitmap)
    {
        // The caller's bitmap is never disposed here; each scaled copy is disposed when it is
        // replaced or in the finally block.
        var start = bitmap;
        var shrunk = start;
        try
        {
            // This allows at most six encodes, each at 7/10 of the previous size, for example
            // 4000x3000, then 2800x2100, then 1960x1470.
            for (var attempt = 0; attempt < 6; attempt++)
            {
                using var stream = new System.IO.MemoryStream();
                shrunk.Save(stream);
                // The limit is 5L << 20, which is 5,242,880 bytes.
                if (stream.Length <= MaxImageBytes)
                {
                    return stream.ToArray();
                }
                var size = new PixelSize(
                    Math.Max(1, shrunk.PixelSize.Width * 7 / 10),
                    Math.Max(1, shrunk.PixelSize.Height * 7 / 10));
                var scaled = shrunk.CreateScaledBitmap(size);
                if (!ReferenceEquals(shrunk, start))
                {
                    shrunk.Dispose();
                }
                shrunk = scaled;
            }
            return null;
        }
        finally
        {
            if (!ReferenceEquals(shrunk, start))
            {
                shrunk.Dispose();
            }
        }
    }
}

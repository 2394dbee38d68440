namespace Bramenex.Client.ViewModels;

/// <summary>
/// A gesture the message window captured, over in the chat pane where the composer
/// actually lives. Each one reuses the control the announcement already names, Paperclip,
/// the autonomy toggle, the preview toggle, Stop, so the shortcut and the button can never
/// disagree about what they do. Each answers whether it did anything, so the window knows
/// whether to swallow the gesture or let it through for real.
/// </summary>
public interface IChatShortcuts
{
    /// <summary>Attach files, handled only while the pane is writable.</summary>
    bool AttachFiles();

    /// <summary>Switch autonomy.</summary>
    bool ToggleAuto();

    /// <summary>Show or hide the preview pane.</summary>
    bool TogglePreview();

    /// <summary>Stop the running turn, and nothing else, never a close.</summary>
    bool Stop();
}

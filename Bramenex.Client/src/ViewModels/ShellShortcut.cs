namespace Bramenex.Client.ViewModels;

/// <summary>
/// Closing one window closes the whole app, but the reply's Stop must still win. Without
/// this the message view's Escape and the main view's global Escape were two
/// <c>KeyboardAccelerator</c>s on one <c>KeyboardAcceleratorPlacementMode.Hidden</c>
/// element, only one of them ever fired. The chat handles Escape exactly when it would
/// actually stop something (a turn running, or connectors still loading on its behalf),
/// and ignores it otherwise, so idle Escape closes the app as usual.
/// </summary>
public enum ShellShortcut
{
    /// <summary>
    /// NewChat has no IChatShortcuts counterpart. The other four mirror its methods one to one.
    /// </summary>
    NewChat,
    AttachFiles,
    ToggleAuto,
    TogglePreview,
    Stop,
}

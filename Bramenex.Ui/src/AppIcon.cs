using System;
using Avalonia.Controls;
using Avalonia.Platform;

namespace Bramenex.Ui;

/// <summary>The app icon for the window, dock and taskbar: the PNG everywhere, the ICO on Windows.</summary>
public static class AppIcon
{
    /// <summary>
    /// avares URIs resolve at runtime, so a renamed asset fails only when ForWindow opens it.
    /// </summary>
    public const string Image = "avares://Bramenex.Ui/Assets/bramenex.png";
    internal const string Windows = "avares://Bramenex.Ui/Assets/bramenex.ico";

    /// <summary>The window/dock/taskbar icon: PNG everywhere, ICO on Windows (native titlebar).</summary>
    public static WindowIcon ForWindow() => new(AssetLoader.Open(new(OperatingSystem.IsWindows() ? Windows : Image)));
}

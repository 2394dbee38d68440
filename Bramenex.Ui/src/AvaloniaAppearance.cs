using Avalonia;
using Avalonia.Platform;
using Avalonia.Styling;
using Bramenex.Client.Platform;
using FluentAvalonia.Styling;

namespace Bramenex.Ui;

/// <summary>Avalonia's switch: one property, applied to the running application. An accessibility contrast
/// preference turns Fluent's high-contrast theme on instead — the system said so, and silently ignoring it
/// would make Settings look broken exactly for the people it is meant for.</summary>
public sealed class AvaloniaAppearance : IAppearance
{
    private string chosen = "";
    private IPlatformSettings? watched;

    public void Apply(string value)
    {
        // Stored before anything else, so the contrast handler always re-applies the latest
        // choice.
        chosen = value;
        // Without a running application the value is only recorded; nothing applies it until Apply
        // runs again.
        if (Application.Current is not { } app) return;

        Watch(app);
        app.RequestedThemeVariant = Variant(value, HighContrast(app.PlatformSettings));
    }

    /// <summary>One subscription is enough — the event carries the colours it changed to, and the chosen
    /// variant is kept here, so a static helper elsewhere answering a second copy could only disagree.</summary>
    private void Watch(Application app)
    {
        // Subscribes at most once; a null PlatformSettings leaves watched unset, so the next Apply
        // tries again. The handler reads chosen, so later choices need no new subscription.
        if (watched is null && app.PlatformSettings is { } platform)
            (watched = platform).ColorValuesChanged += (_, colours) =>
                app.RequestedThemeVariant = Variant(chosen, colours.ContrastPreference == ColorContrastPreference.High);
    }

    /// <summary>
    /// Null settings count as no high contrast.
    /// </summary>
    private static bool HighContrast(IPlatformSettings? settings)
        => settings?.GetColorValues().ContrastPreference == ColorContrastPreference.High;

    /// <summary>Pure, so the four combinations are reachable in tests without an application running.</summary>
    public static ThemeVariant Variant(string value, bool highContrast = false) =>
        highContrast ? FluentAvaloniaTheme.HighContrastTheme : value switch
        {
            "light" => ThemeVariant.Light,
            "dark"  => ThemeVariant.Dark,
            _       => ThemeVariant.Default
        };
}

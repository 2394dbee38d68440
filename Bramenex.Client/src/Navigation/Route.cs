/*
 * Defines a closed set of destinations as nested records, since the private constructor admits
 * only nested subtypes, and record equality compares their parameters.
 */
namespace Bramenex.Client.Navigation;

public abstract record Route
{
    // This way, only the declared sub-types can subclass Route
    private Route()
    {
    }

    public sealed record Home : Route;
    public sealed record NewChat : Route;
    public sealed record Chat(string Id) : Route;
    public sealed record Agents : Route;
    public sealed record Meetings : Route;
    public sealed record Meeting(string Id) : Route;
    public sealed record Routines : Route;
    /// <summary>
    /// Pane defaults to General, so new Settings() equals new Settings(SettingsPane.General).
    /// </summary>
    public sealed record Settings(SettingsPane Pane = SettingsPane.General) : Route;
}

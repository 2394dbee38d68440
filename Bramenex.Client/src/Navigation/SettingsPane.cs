namespace Bramenex.Client.Navigation;

/// <summary>Which pane the settings open on.</summary>
public enum SettingsPane { General, Meetings, Memory, Models, Connectors, Team }

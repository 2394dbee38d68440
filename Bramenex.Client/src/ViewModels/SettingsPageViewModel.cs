using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Bramenex.Client.Navigation;
using Bramenex.Client.Settings;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels;

/// <summary>One entry of the settings sidebar, with the attention marker that says its pane has
/// something wrong in it — surfaced where people look rather than only inside the pane.</summary>
public sealed record SettingsPaneEntry(SettingsPane Pane, string Title, string Intro, string Icon)
{
    /// <summary>
    /// One marker per entry. It keeps the entry's title to build its spoken name.
    /// </summary>
    public PaneAttention Attention { get; } = new(Title);
}

/// <summary>A marker that a sidebar entry's pane needs looking at — shown beside the glyph, and
/// added to the entry's name for screen readers.</summary>
public sealed partial class PaneAttention(string title) : ObservableObject
{
    /// <summary>
    /// Name is derived from Shown, so it's raised with it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Name))]
    public partial bool Shown { get; set; }

    /// <summary>What a person with a screen reader hears instead of the dot.</summary>
    public string Text => Texts.Nav_NeedsAttention;

    /// <summary>The entry's spoken name, qualified only while the marker is showing.</summary>
    public string Name => Shown ? $"{title}, {Text}" : title;
}

/// <summary>
/// Settings with its own sidebar of panes: General, Meetings, Memory, Models, Connectors and
/// Team. Choosing a pane navigates to it.
/// </summary>
public sealed partial class SettingsPageViewModel : PageViewModel, IDisposable
{
    private readonly MeetingContext ctx;
    private bool selecting;

    public SettingsPageViewModel(MeetingContext ctx, SettingsPane pane,
        Func<SettingsPane, object?>? panes = null)
    {
        this.ctx = ctx;
        Panes =
        [
            new(SettingsPane.General, Texts.Settings_General, Texts.Settings_GeneralIntro,
                "Settings"),
            new(SettingsPane.Meetings, Texts.Settings_Meetings, Texts.Settings_MeetingsIntro,
                "Meetings"),
            new(SettingsPane.Memory, Texts.Settings_Memory, Texts.Settings_MemoryIntro,
                "Memory"),
            new(SettingsPane.Models, Texts.Settings_Models, Texts.Settings_ModelsIntro,
                "Models"),
            new(SettingsPane.Connectors, Texts.Settings_Connectors, Texts.Settings_ConnectorsIntro,
                "Connectors"),
            new(SettingsPane.Team, Texts.Settings_Team, Texts.Settings_TeamIntro,
                "Team")
        ];
        // Setting Selected runs OnSelectedChanged. Without the guard, the initial selection would
        // navigate to the pane this page is already showing.
        selecting = true;
        // Throws if the pane isn't one of the six entries.
        Selected = Panes.First(p => p.Pane == pane);
        selecting = false;

        // Without a factory, every pane but Meetings has null content.
        Content = pane == SettingsPane.Meetings ? new MeetingsSettingsViewModel(ctx)
            : panes?.Invoke(pane);

        ShowAttention();
        // Subscribed after the first pass. The state holds this page through the handler until
        // Dispose unhooks it.
        ctx.State.PropertyChanged += OnState;
    }

    public void Dispose()
    {
        ctx.State.PropertyChanged -= OnState;
        (Content as IDisposable)?.Dispose();
    }

    private void OnState(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only the three properties NeedsAttention reads trigger a recheck.
        if (e.PropertyName is "Team" or "SkillSync" or "Connectors")
            ShowAttention();
    }

    private void ShowAttention()
    {
        foreach (var entry in Panes)
            entry.Attention.Shown = SettingsRules.NeedsAttention(entry.Pane, ctx.State.Team,
                ctx.State.SkillSync, ctx.State.Connectors);
    }

    public override string Title => Texts.Nav_Settings;

    public IReadOnlyList<SettingsPaneEntry> Panes { get; }

    [ObservableProperty]
    public partial SettingsPaneEntry Selected { get; set; }

    /// <summary>The pane's own view model: <c>Meetings</c> is built here, the others come from
    /// the factory. Disposed with this page.</summary>
    public object? Content { get; }

    public string PlaceholderText => PlatformTexts.PagePlaceholder();

    partial void OnSelectedChanged(SettingsPaneEntry value)
    {
        // Picking in the sidebar navigates to a new route instead of swapping Content, which is
        // fixed for this page.
        if (!selecting) ctx.Nav.Navigate(new Route.Settings(value.Pane));
    }
}

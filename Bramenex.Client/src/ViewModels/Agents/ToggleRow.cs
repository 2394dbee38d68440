using System;

using CommunityToolkit.Mvvm.ComponentModel;

namespace Bramenex.Client.ViewModels.Agents;

public sealed partial class ToggleRow : ObservableObject
{
    private readonly Action<ToggleRow> changed;

    public ToggleRow(string id, string title, string detail, Action<ToggleRow> changed)
    {
        this.changed = changed;
        Id = id;
        Title = title;
        Detail = detail;
        IsEnabled = true;
    }

    public string Id { get; }

    public string Title { get; }

    public string Detail { get; }

    public bool HasDetail => Detail.Length > 0;

    /// Title and detail as one phrase for the screen reader, so a focused switch announces its whole message.
    public string SpokenName => HasDetail ? Title + ". " + Detail : Title;

    [ObservableProperty]
    public partial bool IsOn { get; set; }

    [ObservableProperty]
    public partial bool IsEnabled { get; set; }

    /// A run in progress that cannot act on this change, so it reads as a lock.
    public bool Locked { get; set; }

    /// <summary>
    /// While locked, the switch snaps back instead of reporting. The reverting assignment raises
    /// this handler again. takingBack makes that pass return at once, so the callback never fires
    /// for the snap-back and the value does not keep flipping.
    /// </summary>
    partial void OnIsOnChanged(bool value)
    {
        if (takingBack)
            return;

        if (!Locked)
            changed(this);
        else
        {
            takingBack = true;
            IsOn = !value;
            takingBack = false;
        }
    }

    bool takingBack;
}

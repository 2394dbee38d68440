using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Api;
using Bramenex.Client.Meetings;
using Bramenex.Client.Platform;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// The field shown in the detail part of the page: its title and what was collected into it.
/// </summary>
public sealed partial class DoneFieldViewModel(DoneViewModel done, MeetingField f) : ObservableObject {
    public string Id => f.Id;
    public string Title => MeetingRules.Title(f);

    /// <summary>
    /// What was *collected* for the field, as the page shows it.
    /// </summary>
    public string ValueText => MeetingRules.Shown(f);

    /// <summary>
    /// Whether this field is the one selected on the page.
    /// </summary>
    public bool IsSelected => done.Selected == f.Id;

    [RelayCommand]
    private void Select() => done.Selected = f.Id;

    public void Refresh() => OnPropertyChanged(nameof(IsSelected));
}

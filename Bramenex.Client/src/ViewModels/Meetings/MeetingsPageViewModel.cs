/*
 * Shows the meetings page by rebuilding week groups and a flat row list from the shared meeting
 * state whenever the meetings, the recording meeting or any filter changes. The watches subscribe
 * to the state and model, and Dispose releases them together with any open new-meeting dialog. The
 * commands hand work to the model or navigation, and list updates come back through Refresh.
 */
using Bramenex.Client.Meetings;
using Bramenex.Client.Navigation;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>The meetings page: the meetings grouped by week, narrowed by one search box, an optional date range
/// and an open-only switch. The filtering is done locally.</summary>
public sealed partial class MeetingsPageViewModel : PageViewModel, IDisposable
{
  readonly MeetingContext ctx;

  /// <summary>
  /// Holds the property-change subscriptions set up in the constructor; they stay alive until
  /// Dispose.
  /// </summary>
  readonly Watches watches = new();

  public MeetingsPageViewModel(MeetingContext ctx)
  {
    this.ctx = ctx;
    // Runs before the watches are added, so Groups, Rows and IsEmpty already hold values when the
    // page is first bound.
    Refresh();

    watches.On(
      ctx.State,
      p =>
      {
        if (p == nameof(MeetingContext.State.Meetings))
          Refresh();
      }
    );
    watches.On(
      ctx.Model,
      p =>
      {
        // The recording flag on each row comes from RecordingMeeting, so the rows must be rebuilt
        // when it moves.
        if (p == nameof(MeetingContext.Model.RecordingMeeting))
          Refresh();
        else if (p == nameof(MeetingContext.Model.Alert))
          OnPropertyChanged(nameof(Alert));
      }
    );
  }

  public void Dispose()
  {
    watches.Dispose();
    NewMeeting?.Dispose();
  }

  public override string Title => Texts.Nav_Meetings;

  public string EmptyTitle => Texts.Meetings_EmptyTitle;
  public string EmptyText => Texts.Meetings_EmptyText;
  public string NewText => Texts.Meetings_New;
  public string OpenText => Texts.Meetings_Open;
  public string DeleteText => Texts.Meetings_Delete;

  [ObservableProperty]
  public partial IReadOnlyList<MeetingRow> Rows { get; private set; }

  [ObservableProperty]
  public partial IReadOnlyList<MeetingGroup> Groups { get; private set; }

  [ObservableProperty]
  public partial bool IsEmpty { get; private set; }

  /// <summary>
  /// True when meetings exist but the filters match none, e.g. three meetings and a search that
  /// hits none gives IsEmpty false and zero rows; being computed, it is raised by hand in Refresh.
  /// </summary>
  public bool NothingSelected => !IsEmpty && Rows.Count == 0;

  [ObservableProperty]
  public partial string Search { get; set; } = "";

  [ObservableProperty]
  [NotifyCanExecuteChangedFor(nameof(ClearRangeCommand))]
  public partial DateTime? From { get; set; }

  [ObservableProperty]
  [NotifyCanExecuteChangedFor(nameof(ClearRangeCommand))]
  public partial DateTime? To { get; set; }

  [ObservableProperty]
  public partial bool OpenOnly { get; set; }

  /// <summary>Either end of the date range is set.</summary>
  public bool HasRange => From is not null || To is not null;

  /// <summary>
  /// Enabled only while HasRange holds; From and To re-raise CanExecuteChanged for this command.
  /// </summary>
  [RelayCommand(CanExecute = nameof(HasRange))]
  void ClearRange()
  {
    // Each assignment fires its change hook, so clearing both ends can run Refresh twice.
    From = null;
    To = null;
  }

  public string SearchText => Texts.Meetings_Search;
  public string FromText => Texts.Meetings_From;
  public string ToText => Texts.Meetings_To;
  public string ClearRangeText => Texts.Meetings_ClearRange;
  public string OpenOnlyText => Texts.Meetings_OpenOnly;
  public string NoMatchText => Texts.Meetings_NoMatch;

  [ObservableProperty]
  public partial NewMeetingViewModel? NewMeeting { get; private set; }

  public string? Alert => ctx.Model.Alert;

  [RelayCommand]
  void DismissAlert() => ctx.Model.Alert = null;

  [RelayCommand]
  void New()
  {
    NewMeeting?.Dispose();
    // The callback lets the dialog close itself, disposing it and dropping the page's reference.
    NewMeeting = new NewMeetingViewModel(ctx, () =>
    {
      NewMeeting?.Dispose();
      NewMeeting = null;
    });
  }

  [RelayCommand]
  void Open(MeetingRow row)
  {
    ctx.Nav.Navigate(new Navigation.Route.Meeting(row.Id));
  }

  /// <summary>If the server does not take the change, the list is rebuilt from the current state.</summary>
  [RelayCommand(AllowConcurrentExecutions = true)]
  async Task ToggleChecked(MeetingRow row)
  {
    // Concurrent executions are allowed, so several rows can be toggled while earlier calls are
    // still pending.
    if (!await ctx.Model.SetCheckedAsync(row.Id, !row.Checked))
      Refresh();
  }

  /// <summary>Deletes the meeting once the user has confirmed it.</summary>
  [RelayCommand]
  async Task Delete(MeetingRow row)
  {
    if (await MeetingActions.ConfirmDeleteMeeting(ctx, row.Title))
      await ctx.Model.DeleteAsync(row.Id);
  }

  void Refresh()
  {
    // Dates go through DateOnly.FromDateTime, so only the day of From and To matters, not the
    // time.
    Groups = MeetingRules
      .Weeks(
        ctx.State.Meetings,
        Search,
        From is { } f ? DateOnly.FromDateTime(f) : null,
        To is { } t ? DateOnly.FromDateTime(t) : null,
        ctx.Zone,
        OpenOnly
      )
      .Select(w => new MeetingGroup(
        w.Header,
        w.Meetings.Select(m => new MeetingRow(
            m.Id,
            m.Title,
            ctx.Model.StatusText(m),
            MeetingTexts.When(m.CreatedAt, ctx.Zone),
            m.Status == MeetingStatus.Failed,
            m.Working,
            ctx.Model.RecordingMeeting == m.Id,
            m.Checked
          ))
          .ToList()
      ))
      .ToList();
    // Rows follow the group order, so its count is the number of meetings shown after filtering.
    Rows = Groups.SelectMany(g => g.Rows).ToList();

    // Counts the unfiltered meetings, which separates having no meetings at all from having no
    // matches.
    IsEmpty = ctx.State.Meetings.Count == 0;
    OnPropertyChanged(nameof(NothingSelected));
  }

  partial void OnSearchChanged(string value) => Refresh();

  partial void OnFromChanged(DateTime? value) => Refresh();

  partial void OnToChanged(DateTime? value) => Refresh();

  partial void OnOpenOnlyChanged(bool value) => Refresh();
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Bramenex.Client.Api;
using Bramenex.Client.Navigation;
using Bramenex.Client.Routines;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Routines;

/// <summary>One row of "Bisherige Läufe" — a run is just the chat it opened.</summary>
public sealed record RunRow(string ChatId, string When, string Status)
{
    /// <summary>"When · status", or just "When" without a status.</summary>
    public string Line => Status.Length == 0 ? When : $"{When} · {Status}";
}

/// <summary>
/// One routine as a form. Saving writes the
/// routine back through the API at once.
/// </summary>
public sealed partial class RoutineEditorViewModel : ObservableObject
{
    /// <summary>How many of a routine's newest runs the form shows.</summary>
    public const int RunsShown = 10;

    private readonly RoutinesContext ctx;
    private readonly Routine original;
    private readonly Action close;
    private readonly Func<string, Task> deleted;
    private readonly Func<bool, Task<bool>> mayDiscard;
    /// <summary>
    /// Snapshot taken after every field is set, so HasChanges compares the form only against its
    /// own starting state; a routine that was merely opened reports no changes.
    /// </summary>
    private readonly Routine opened;       // the clone the form was built from

    private int hour;
    private int minute;

    public RoutineEditorViewModel(
        RoutinesContext ctx,
        Routine routine,
        Action close,
        Func<string, Task> deleted,
        Func<bool, Task<bool>>? mayDiscard = null)
    {
        this.ctx = ctx;
        original = routine;
        this.close = close;
        this.deleted = deleted;
        // Without a callback, leaving never asks and always discards.
        this.mayDiscard = mayDiscard ?? (_ => Task.FromResult(true));

        Name = routine.Name;
        Prompt = routine.Prompt;
        // Captured once; agents added or removed later don't appear until the form is rebuilt.
        Agents = ctx.State.Agents.Select(a => new Choice(a.Id, a.Name)).ToList();
        // Null when the routine's agent no longer exists. An existing routine then keeps Agent
        // null and shows the error below, and CanSave stays false until a live agent is picked.
        var agent = Agents.FirstOrDefault(a => a.Value == routine.AgentId);
        // A new routine starts with the built-in agent, then whatever comes first.
        agent ??= IsNew
            ? Agents.FirstOrDefault(a => a.Value == ctx.State.BuiltinAgent?.Id) ?? Agents.FirstOrDefault()
            : null;
        Agent = agent;
        if (agent is null && !IsNew)
            Error = "Den Agenten dieser Routine gibt es nicht mehr. Wähle einen anderen.";

        Weekdays = Enumerable.Range(1, 7)
            .Select(d => new Choice(d.ToString(CultureInfo.InvariantCulture), RoutineTexts.Weekday(d)))
            .ToList();
        Minutes = Enumerable.Range(0, 12).Select(i => i * RoutineRules.MinuteStep)
            .Select(m => new Choice(m.ToString(CultureInfo.InvariantCulture), $":{m:00}"))
            .ToList();

        (hour, minute) = RoutineRules.HourMinute(routine.Schedule.Time);

        // Kinds this form doesn't offer fall back to daily.
        var offered = routine.Schedule.Kind is "weekly" or "hourly";
        Kind = offered ? routine.Schedule.Kind : "daily";
        // An out-of-range weekday lands on the nearest end: 0 becomes the first entry and 9 the
        // seventh. This also ensures Weekday is never null, which Edited relies on.
        Weekday = Weekdays[Math.Clamp(routine.Schedule.Weekday, 1, 7) - 1];

        Runs = IsNew
            ? []
            : RoutineRules.Runs(ctx.State.Chats, routine.Id)
                .Take(RunsShown)
                .Select(c => new RunRow(c.Id,
                    RoutineTexts.RunTime(c.CreatedAt, ctx.Zone),
                    c.Waiting ? "braucht dich" : c.Running ? "läuft gerade" : ""))
                .ToList();

        // The opened clone is what has-changes compares against, so a routine
        // that was only opened leaves without asking.
        opened = Edited;
    }

    /// <summary>True while the form still differs from how it was opened.</summary>
    public bool HasChanges => Edited != opened;

    // ─── host contract ───────────────────────────────────────────

    public bool IsNew => original.Id.Length == 0;
    /// <summary>
    /// Uses the name the routine was opened with, not the one being edited.
    /// </summary>
    public string Heading => IsNew ? "Neue Routine" : original.Name;

    // ─── fields ──────────────────────────────────────────────────

    public string NameLabel => "Name";
    public string AgentLabel => "Agent";
    public string WhatLabel => "Was soll erledigt werden?";
    public string WhenLabel => "Wann?";
    public string HowOftenLabel => "Wie oft";
    public string DailyText => "Täglich";
    public string WeeklyText => "Wöchentlich";
    public string HourlyText => "Stündlich";
    public string DayLabel => "Tag";
    public string MinuteLabel => "Minute";
    public string TimeLabel => "Uhrzeit";
    public string RunsLabel => "Bisherige Läufe";
    public string SaveText => "Sichern";
    public string CancelText => "Abbrechen";
    public string DeleteText => "Routine löschen …";

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    public partial string Name { get; set; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    public partial string Prompt { get; set; }

    public IReadOnlyList<Choice> Agents { get; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    public partial Choice? Agent { get; set; }

    /// <summary>"daily", "weekly" or "hourly" — the segmented control's value.</summary>
    [ObservableProperty,
     NotifyPropertyChangedFor(nameof(IsDaily)),
     NotifyPropertyChangedFor(nameof(IsWeekly)),
     NotifyPropertyChangedFor(nameof(IsHourly)),
     NotifyPropertyChangedFor(nameof(ShowsTime))]
    public partial string Kind { get; set; }

    /// <summary>The segmented control's three segments.</summary>
    public bool IsDaily
    {
        get => Kind == "daily";
        set { if (value) Kind = "daily"; }
    }

    public bool IsWeekly
    {
        get => Kind == "weekly";
        set { if (value) Kind = "weekly"; }
    }

    public bool IsHourly
    {
        get => Kind == "hourly";
        set { if (value) Kind = "hourly"; }
    }

    /// <summary>The time of day shows for every kind but hourly.</summary>
    public bool ShowsTime => !IsHourly;

    public IReadOnlyList<Choice> Weekdays { get; }

    [ObservableProperty]
    public partial Choice? Weekday { get; set; }

    public TimeSpan? Time
    {
        get => new(hour, minute, 0);
        set
        {
            // A cleared picker yields null and leaves the last time in place.
            if (value is not { } t) return;
            SetTime(t.Hours, t.Minutes);
        }
    }

    public IReadOnlyList<Choice> Minutes { get; }

    public Choice Minute
    {
        // Picks the slot at or below the stored minute, so 37 shows as ":35" until another slot is
        // picked. Minutes must stay twelve five-minute steps in order, and minute must be 0..59 or
        // this index is out of range.
        get => Minutes[minute / RoutineRules.MinuteStep];
        set => SetTime(hour, int.Parse(value.Value, CultureInfo.InvariantCulture));
    }

    private void SetTime(int h, int m)
    {
        // Returns early on an unchanged time so Time and Minute don't notify without a change.
        if (hour == h && minute == m) return;
        (hour, minute) = (h, m);
        OnPropertyChanged(nameof(Time));
        OnPropertyChanged(nameof(Minute));
    }

    // ─── past runs ───────────────────────────────────────────────

    public IReadOnlyList<RunRow> Runs { get; }
    public bool HasRuns => Runs.Count > 0;

    [ObservableProperty] public partial string? Error { get; private set; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    public partial bool Busy { get; private set; }

    // ─── sheet ───────────────────────────────────────────────────

    /// <summary>The routine as it stands now — what Save would write.</summary>
    public Routine Edited => original with
    {
        Name = Name.Trim(),
        Prompt = Prompt,
        AgentId = Agent?.Value ?? "",
        Schedule = RoutineRules.Normalized(new Schedule
        {
            Kind = Kind,
            Time = RoutineRules.Time(hour, minute),
            Weekday = int.Parse(Weekday!.Value, CultureInfo.InvariantCulture),
        }),
    };

    /// <summary>
    /// Only a new routine may save without an agent; Edited then writes an empty AgentId. Name and
    /// prompt need at least one non-whitespace character.
    /// </summary>
    private bool CanSave() => !Busy
        && (Agent is not null || IsNew)
        && Name.Trim().Length > 0 && Prompt.Trim().Length > 0;

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task Save()
    {
        // Busy disables Save while the request runs. The finally block resets it even when saving
        // fails, and on success close() runs first.
        Busy = true;
        try
        {
            await ctx.Api.SaveRoutineAsync(Edited);
            close();
        }
        catch (CoreException e)
        {
            // Only CoreException is shown in the form, including the core-down case from ctx.Api;
            // other exceptions propagate.
            Error = RoutineTexts.Error(e);
        }
        finally
        {
            Busy = false;
        }
    }

    [RelayCommand]
    private async Task Cancel()
    {
        // Leaving a form with unsaved edits asks first; leaving one that was only
        // opened goes straight through.
        if (await mayDiscard(HasChanges)) close();
    }

    [RelayCommand]
    private async Task Delete()
    {
        // A new routine has nothing stored to delete, and an existing one is deleted only after
        // confirmation. The form closes before the deletion callback runs.
        if (IsNew || !await RoutinesPageViewModel.ConfirmDelete(ctx, original.Name)) return;
        close();
        await deleted(original.Id);
    }

    [RelayCommand]
    private async Task OpenRun(RunRow run)
    {
        // Opening a past run leaves the form, so unsaved edits get the same question
        // Cancel asks.
        if (!await mayDiscard(HasChanges)) return;
        close();
        ctx.Nav.Navigate(new Route.Chat(run.ChatId));
    }

    /// <summary>
    /// Clears the error only when it is exactly the dead-agent text, so a save error stays visible
    /// after changing the agent.
    /// </summary>
    partial void OnAgentChanged(Choice? value)
    {
        // The editor's own dead-agent prompt steps aside once a live one is picked.
        if (value is not null && Error == "Den Agenten dieser Routine gibt es nicht mehr. Wähle einen anderen.")
            Error = null;
    }
}

/// <summary>
/// Routines' slice of the shell-level objects a page needs, handed down whole
/// rather than one field at a time.
/// </summary>
public sealed class RoutinesContext
{
    public RoutinesContext(AppState state, INavigator nav, Platform.IDialogs dialogs)
    {
        State = state;
        Nav = nav;
        Dialogs = dialogs;
        // Zone and Now are init-settable so a caller can replace the local zone and clock.
        Zone = TimeZoneInfo.Local;
        Now = () => DateTimeOffset.Now;
    }

    public AppState State { get; }
    public INavigator Nav { get; }
    public Platform.IDialogs Dialogs { get; }
    /// <summary>The time zone run times are shown in.</summary>
    public TimeZoneInfo Zone { get; init; }
    public Func<DateTimeOffset> Now { get; init; }

    /// <summary>
    /// Throws CoreException while the core isn't running, so every API call made through here can
    /// fail that way.
    /// </summary>
    public CoreApi Api => State.Api ?? throw CoreException.CoreDown("core not running");

    public PageViewModel? Page(Route route) =>
        route is Route.Routines ? new RoutinesPageViewModel(this) : null;
}

/*
 * Drives the models settings pane: it lists the connections held in app state, builds the
 * default-model dropdown from the setup's models, and lets the user pick a default, remove a
 * connection or add one. The constructor builds the rows, the options and the selection, then
 * watches AppState and SetupModel so that changes to connections or models rebuild them; a
 * connection change also starts a model refresh. A syncing flag separates selection writes made by
 * code from picks made by the user, so only user picks reach SetDefault. Server calls run as tasks
 * exposed through Changing and Refreshing, and failures land in DefaultError, ConnectionError or
 * AddError.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.State;
using Bramenex.Client.Wire;
using Bramenex.Client.Wire.Bodies;
using Meetings = Bramenex.Client.ViewModels.Meetings;

namespace Bramenex.Client.ViewModels.Settings;

public sealed partial class ModelsSettingsViewModel : ObservableObject, IDisposable
{
    private readonly SettingsContext ctx;
    private readonly Meetings.Watches watches = new();
    /// <summary>
    /// True while code itself writes Options or Selected, so OnSelectedChanged treats those writes
    /// as no user choice.
    /// </summary>
    private bool syncing;

    public ModelsSettingsViewModel(SettingsContext ctx)
    {
        this.ctx = ctx;
        Rows = RowsNow();
        Options = OptionsNow();
        // Options must be built before this, because SyncSelection looks up the current default
        // among them.
        SyncSelection();

        watches.On(ctx.State, property =>
        {
            if (property == nameof(AppState.Connections))
            {
                Rows = RowsNow();
                // The current models are regarded at once below; the refreshed list is handled by
                // the Setup watch when Models changes.
                Refreshing = ctx.Setup.RefreshModelsAsync();
                RegardModels();
            }
            else if (property == nameof(AppState.DefaultModel))
            {
                RegardModels();
            }
        });
        watches.On(ctx.Setup, property =>
        {
            if (property == nameof(SetupModel.Models))
            {
                RegardModels();
            }
        });
        // Started after both watches are registered, so a Models change from this refresh is seen.
        Refreshing = ctx.Setup.RefreshModelsAsync();
    }

    public void Dispose() => watches.Dispose();

    public Task Changing { get; private set; } = Task.CompletedTask;
    public Task Refreshing { get; private set; }

    private IReadOnlyList<ModelInfo> Models => ctx.Setup.Models;

    public string DefaultHeading => SettingsTexts.Models_Default;
    public string DefaultFooter => SettingsTexts.Models_DefaultFooter;
    public string NoModelsText => SettingsTexts.Models_NoModels;
    public string RetryText => SettingsTexts.Models_Retry;

    /// <summary>
    /// The section shows as soon as a connection exists, for example one whose models have not
    /// loaded yet.
    /// </summary>
    public bool ShowDefault => Models.Count > 0 || ctx.State.Connections.Count > 0;
    public bool NoModels => Models.Count == 0;
    public bool HasModels => Models.Count > 0;

    [ObservableProperty]
    public partial IReadOnlyList<Meetings.Choice> Options { get; private set; }

    [ObservableProperty]
    public partial Meetings.Choice? Selected { get; set; }

    [ObservableProperty]
    public partial string? DefaultError { get; private set; }

    private void RegardModels()
    {
        // New options make the view write its old item back into Selected; that is no choice either.
        syncing = true;
        try { Options = OptionsNow(); }
        finally { syncing = false; }
        SyncSelection();
        // These depend on Models, which raises no change of its own here, so they are raised by
        // hand.
        OnPropertyChanged(nameof(ShowDefault));
        OnPropertyChanged(nameof(NoModels));
        OnPropertyChanged(nameof(HasModels));
    }

    /// <summary>
    /// A placeholder comes first when needed, so the selection always has a matching entry: an
    /// empty-valued prompt when no default is set, or an entry carrying the default's id when no
    /// model has that id.
    /// </summary>
    private List<Meetings.Choice> OptionsNow()
    {
        string chosen = ctx.State.DefaultModel;
        var list = new List<Meetings.Choice>();
        if (chosen.Length == 0)
        {
            list.Add(new Meetings.Choice("", SettingsTexts.Models_PleaseChoose));
        }
        else if (Models.All(m => m.Id != chosen))
        {
            list.Add(new Meetings.Choice(chosen,
                SettingsRules.Format(SettingsTexts.Models_Unavailable, SettingsRules.ModelName(chosen, Models))));
        }
        // Names get a connection prefix only when more than one connection contributes models;
        // with two such connections a model shows as "Work: name", with one it shows as "name".
        bool numbered = ctx.State.Connections.Count(c => Models.Any(m => m.ConnectionId == c.Id)) > 1;
        foreach (ModelInfo m in Models)
        {
            string name = numbered
                ? (ctx.State.Connections.FirstOrDefault(c => c.Id == m.ConnectionId)?.Name ?? m.ConnectionId) + ": " + m.Name
                : m.Name;
            string extras = SettingsRules.Extras(m);
            list.Add(new Meetings.Choice(m.Id, extras.Length == 0 ? name : name + "  ·  " + extras));
        }
        return list;
    }

    private void SyncSelection()
    {
        syncing = true;
        try { Selected = Options.FirstOrDefault(o => o.Value == ctx.State.DefaultModel); }
        finally { syncing = false; }
    }

    partial void OnSelectedChanged(Meetings.Choice? value)
    {
        // Skips code writes, a cleared selection, the empty prompt entry and a re-pick of the
        // current default.
        if (syncing || value is null || value.Value.Length == 0 || value.Value == ctx.State.DefaultModel)
        {
            return;
        }
        Changing = SetDefault(value.Value);
    }

    /// <summary>
    /// State is changed before the server call, so the choice shows at once; on failure the
    /// previous default is restored, but only if nothing else changed the default meanwhile, in
    /// which case the error is dropped so the newer pick stays. Cancellation passes through without
    /// rollback.
    /// </summary>
    private async Task SetDefault(string id)
    {
        DefaultError = null;
        string before = ctx.State.DefaultModel;
        ctx.State.DefaultModel = id;
        try
        {
            await ctx.Setup.Api().SetDefaultModelAsync(id);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            if (ctx.State.DefaultModel != id)
            {
                return;
            }
            DefaultError = ErrorTexts.For(e);
            ctx.State.DefaultModel = before;
        }
    }

    [RelayCommand]
    private Task Retry() => Refreshing = ctx.Setup.RefreshModelsAsync();

    public string ConnectionsHeading => SettingsTexts.Models_Connections;
    public string NoConnectionsText => SettingsTexts.Models_NoConnections;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NoConnections))]
    public partial IReadOnlyList<ConnectionRow> Rows { get; private set; }

    public bool NoConnections => Rows.Count == 0;

    [ObservableProperty]
    public partial string? ConnectionError { get; private set; }

    private List<ConnectionRow> RowsNow() => ctx.State.Connections.Select(c => new ConnectionRow(c)).ToList();

    [RelayCommand]
    private async Task Remove(ConnectionRow row)
    {
        // The wording differs when the last connection is being removed.
        string message = ctx.State.Connections.Count == 1
            ? SettingsTexts.Models_RemoveOnly
            : SettingsTexts.Models_RemoveOther;
        bool confirmed = await ctx.Dialogs.ConfirmAsync(new Confirmation(
            Title: SettingsTexts.Models_RemoveTitle, Message: message,
            ConfirmText: SettingsTexts.Models_RemoveConfirm, Destructive: true));
        if (!confirmed)
        {
            return;
        }
        ConnectionError = null;
        try
        {
            // No row is removed here; Rows is rebuilt only by the Connections watch.
            await ctx.Setup.Api().DeleteConnectionAsync(row.Connection.Id);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            ConnectionError = ErrorTexts.For(e);
        }
    }

    public string AddConnectionText => SettingsTexts.Models_AddConnection;
    public string AddTitle => SettingsTexts.Models_AddTitle;
    public string AddText => SettingsTexts.Models_Add;
    public string CancelText => SettingsTexts.Common_Cancel;
    public string NamePlaceholder => SettingsTexts.Server_Name;
    public string AddressPlaceholder => SettingsTexts.Server_Address;
    public string KeyPlaceholder => SettingsTexts.Server_Key;

    [ObservableProperty]
    public partial bool IsAdding { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    public partial string NewName { get; set; } = "konduit";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    public partial string NewAddress { get; set; } = "";

    [ObservableProperty]
    public partial string NewKey { get; set; } = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    public partial bool Adding { get; private set; }

    [ObservableProperty]
    public partial string? AddError { get; private set; }

    /// <summary>
    /// NewKey plays no part in this check, which is why it carries no notification for CanAdd.
    /// </summary>
    public bool CanAdd => !Adding && SettingsRules.ServerComplete(NewName, NewAddress);

    [RelayCommand]
    private void StartAdding()
    {
        NewName = "konduit";
        NewAddress = "";
        NewKey = "";
        AddError = null;
        IsAdding = true;
    }

    [RelayCommand]
    private void CancelAdding()
    {
        // Cancelling is ignored while an add is in flight.
        if (Adding)
        {
            return;
        }
        // Only the key is cleared; name and address stay until StartAdding resets them.
        NewKey = "";
        IsAdding = false;
    }

    [RelayCommand]
    private async Task Add()
    {
        // The command has no CanExecute, so the check is made here.
        if (!CanAdd)
        {
            return;
        }
        Adding = true;
        AddError = null;
        try
        {
            string server = NewAddress.Trim();
            await ctx.Setup.Api().AddConnectionAsync(new NewConnection(
                Name: NewName.Trim(),
                Kind: server.Length == 0 ? "konduit" : "openai",
                BaseURL: server,
                ApiKey: NewKey.Trim()));
            // On success the form closes and the key is wiped; on failure it stays open with
            // AddError, and the finally block re-enables adding either way.
            NewKey = "";
            IsAdding = false;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            AddError = ErrorTexts.For(e);
        }
        finally
        {
            Adding = false;
        }
    }
}

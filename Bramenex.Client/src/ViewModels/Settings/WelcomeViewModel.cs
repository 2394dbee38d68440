using Bramenex.Client.Settings;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Settings;

/// <summary>
/// The first screen for a new person: the same Team / Own / Other offer the model screen makes,
/// answered the same way, then the model they were offered. After it stands what standing there
/// always was, so a person who skips it still has settings.
/// </summary>
public sealed partial class WelcomeViewModel : PageViewModel, IDisposable
{
    readonly SetupModel setup;
    readonly Watches watches = new();

    /// <summary>
    /// The model offer started in the background once a connection appeared. Kept so one that
    /// failed can be observed rather than lost.
    /// </summary>
    public Task Working { get; private set; } = Task.CompletedTask;

    public WelcomeViewModel(SetupModel setup)
    {
        this.setup = setup;

        // The team side answers to two things: the signed-in state, and answering "sign in" before
        // the state says anything. Until one of them moves the screen misses what the socket says.
        watches.On(setup.State, property =>
        {
            // property is compared by name, so these strings must match the property names the state
            // raises.
            if (property == "Team")
                TeamChanged();
            if (property == "Connections")
                ConnectionsChanged();
        });
        watches.On(setup, property =>
        {
            if (property is "SigningIn" or "TeamServerField")
                TeamChanged();
        });

        // The panel users open comes first. A page showing its truth once and nothing ever again
        // stops working at the moment it is needed, quietly, with nothing said.
        TeamChanged();
        // When a connection already exists at construction, this starts the model offer at once,
        // and Working holds it.
        ConnectionsChanged();
    }

    /// <summary>
    /// Ends the watches made in the constructor, so state changes stop reaching a screen no longer
    /// in use.
    /// </summary>
    public void Dispose() => watches.Dispose();

    public override string Title => "Bramenex";

    // ============ which screen ============

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsQuestion), nameof(IsTeam), nameof(IsOwn), nameof(IsOther), nameof(IsModel))]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    WelcomeStep step = WelcomeStep.Question;

    public bool IsQuestion => Step == WelcomeStep.Question;
    public bool IsTeam => Step == WelcomeStep.Team;
    public bool IsOwn => Step == WelcomeStep.Own;
    public bool IsOther => Step == WelcomeStep.Other;
    public bool IsModel => Step == WelcomeStep.Model;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnect), nameof(CanGoBack), nameof(CanFinish))]
    bool busy;

    public bool CanGoBack => !Busy;

    [ObservableProperty]
    string? error;

    void Go(WelcomeStep next)
    {
        if (Step == WelcomeStep.Team)
            // The task keeps running — started in the browser it is bound to, cancelling would make
            // a delivery that has already happened look like a refusal.
            setup.SigningIn = false;

        // What was typed belongs to the screen it was typed at, so leaving takes it away.
        if (next != WelcomeStep.Own)
            Key = "";
        if (next != WelcomeStep.Other)
            ServerKey = "";

        // Any step change clears both error texts, so an error never shows on a screen other than
        // the one that caused it.
        Error = null;
        SignInError = null;
        Step = next;
    }

    public string QuestionTitle => SettingsTexts.Welcome_QuestionTitle;
    public string QuestionDetail => SettingsTexts.Welcome_QuestionDetail;
    public string TeamChoice => SettingsTexts.Welcome_TeamChoice;
    public string TeamChoiceDetail => SettingsTexts.Welcome_TeamChoiceDetail;
    public string OwnChoice => SettingsTexts.Welcome_OwnChoice;
    public string OwnChoiceDetail => SettingsTexts.Welcome_OwnChoiceDetail;
    public string BackText => SettingsTexts.Welcome_Back;

    [RelayCommand]
    void ChooseTeam() => Go(WelcomeStep.Team);

    [RelayCommand]
    void ChooseOwn() => Go(WelcomeStep.Own);

    [RelayCommand]
    void ChooseOther() => Go(WelcomeStep.Other);

    [RelayCommand]
    void Back()
    {
        // Back from Other returns to Own, because Other is reached from the Own screen. Every
        // other step returns to the question. Nothing moves while a connect or offer is running.
        if (!Busy)
            Go(Step == WelcomeStep.Other ? WelcomeStep.Own : WelcomeStep.Question);
    }

    // ============ bramenex team ============

    Team? TeamNow => setup.State.Team;

    bool TeamWorks
    {
        get
        {
            var t = TeamNow;
            // SignedIn alone is not enough. A "signed_out" error means the session is gone even
            // though the flag still says signed in.
            return t is not null && t.SignedIn && t.Error?.Code != "signed_out";
        }
    }

    public string TeamTitle => SettingsTexts.Welcome_TeamTitle;

    public string TeamDetail => TeamWorks ? SettingsTexts.Welcome_TeamSignedIn : SettingsTexts.Welcome_TeamDetail;

    public bool Waiting => setup.SigningIn;
    public string WaitingText => SettingsTexts.Team_Waiting;
    public string CancelText => SettingsTexts.Common_Cancel;
    public string ReopenText => SettingsTexts.Team_Reopen;

    /// <summary>
    /// While a browser sign-in is waiting, this is false even for an account that works. The team
    /// lists and setting-up notices then give way to the waiting notice.
    /// </summary>
    bool SignedIn => !Waiting && TeamWorks;

    public string? TeamError => Waiting ? null : TeamNow?.Error is { } teamError ? SettingsRules.ErrorText(teamError) : null;

    [ObservableProperty]
    string? signInError;

    /// <summary>
    /// TeamNow! holds because SignedIn implies TeamWorks, which already checked TeamNow for null.
    /// The same holds in ShowChoice, TeamChosen and the two ShowX properties after it.
    /// </summary>
    public bool ShowNoTeam => SignedIn && TeamNow!.Teams.Count == 0;
    public string NoTeamText => SettingsRules.Format(SettingsTexts.Team_NoTeamYet, TeamNow?.Email ?? "");
    public string SignOutText => SettingsTexts.Team_SignOut;
    public string CreateTeamText => SettingsTexts.Team_Create;
    public string CheckAgainText => SettingsTexts.Team_CheckAgain;

    /// <summary>More than one team: pick one.</summary>
    public bool ShowChoice => SignedIn && TeamNow!.NeedsChoice;
    public string WhichTeamText => SettingsTexts.Team_WhichTeam;
    public IReadOnlyList<TeamMembership> Teams => TeamNow?.Teams ?? [];

    /// <summary>
    /// The team is chosen and the server behind it answered. Without this the screen goes on to
    /// offer providers and models for a server that never responded — of which there are none,
    /// because nothing came.
    /// </summary>
    bool TeamChosen => SignedIn && TeamNow!.Teams.Count > 0 && !TeamNow.NeedsChoice && TeamNow.Error is null;

    /// <summary>Chosen, but nothing has come back yet — the first fetch may simply still be running.</summary>
    public bool ShowSettingUp => TeamChosen && TeamNow!.SyncedAt.Length == 0;
    public string SettingUpText => SettingsTexts.Team_SettingUp;

    /// <summary>Chosen, and the first fetch has come back empty — the server is not there.</summary>
    public bool ShowNoConnection => TeamChosen && TeamNow!.SyncedAt.Length > 0;
    public string NoConnectionText => SettingsTexts.Team_NoConnection;

    /// <summary>
    /// Signing in is optional — running your own server, or another provider, is just as good, so
    /// it is offered rather than forced. The button is there whether the listener has failed or not;
    /// one that has is cleared the moment it is pressed, so trying again is possible at all — before
    /// this, a remote page that had lost its listener simply had nothing to press.
    /// </summary>
    public bool ShowSignIn => !Waiting && !SignedIn;
    public string SignInText => TeamNow?.Error?.Code == "signed_out"
        ? SettingsTexts.Team_SignInAgain
        : SettingsTexts.Team_SignInBrowser;

    // ============ bramenex team on a server of its own ============

    public bool ShowOtherServer => !Waiting && TeamNow?.SignedIn != true;
    public string OtherServerText => SettingsTexts.Team_OtherServer;
    public string ServerAddressText => SettingsTexts.Team_ServerAddress;
    public string ServerPlaceholder => "https://teams.bramenex.example";

    /// <summary>Two-way with the call's own screen — the same address, whether typed here or there.</summary>
    public string TeamServer
    {
        get => setup.TeamServerField;
        set => setup.TeamServerField = value;
    }

    void TeamChanged()
    {
        // A foreign connection's page answers by signing in — and the state that lets this screen
        // decide its own position, offering the server only afterwards, may never arrive at all.
        // The page opening is the decision, and it also lets the Back button reach the start.
        if (setup.SigningIn || TeamNow is not null)
            if (Step == WelcomeStep.Question)
                Step = WelcomeStep.Team;

        // The properties read elsewhere, not only the one that happens to change with them.
        foreach (var name in new[] { nameof(TeamDetail), nameof(Waiting), nameof(TeamError), nameof(ShowNoTeam),
            nameof(NoTeamText), nameof(ShowChoice), nameof(Teams), nameof(ShowSettingUp),
            nameof(ShowNoConnection), nameof(ShowSignIn), nameof(SignInText), nameof(ShowOtherServer), nameof(TeamServer) })
            OnPropertyChanged(name);
    }

    [RelayCommand]
    async Task SignIn()
    {
        // The notice goes at once: nobody waits on a browser saying nothing.
        SignInError = null;
        try
        {
            await setup.StartTeamSignInAsync();
        }
        catch (Exception caught) when (caught is not OperationCanceledException)
        {
            // A cancelled sign-in says nothing. Any other failure is shown beside the sign-in
            // button rather than in the general Error.
            SignInError = ErrorTexts.For(caught);
        }
    }

    [RelayCommand]
    void CancelSignIn() => setup.SigningIn = false;

    /// <summary>
    /// With more than one team, which one this computer works in. One call settles the whole
    /// change — teams, providers, models, consent — so the rest of the screen follows by itself.
    /// </summary>
    [RelayCommand]
    Task ChooseMembership(TeamMembership team) => Attempt(api => api.ChooseTeamAsync(team.Id));

    [RelayCommand]
    Task SignOut() => Attempt(api => api.SignOutAsync());

    [RelayCommand]
    void OpenTeamServer() => setup.OpenTeamServer();

    /// <summary>"Check again" once a team has been made on the server: the team fetch runs anew.</summary>
    [RelayCommand]
    Task Sync() => Attempt(api => api.SyncTeamAsync());

    async Task Attempt(Func<Api.CoreApi, Task> call)
    {
        SignInError = null;
        try
        {
            await call(setup.Api());
        }
        catch (Exception caught) when (caught is not OperationCanceledException)
        {
            // Same rule as SignIn: team calls report into SignInError, and cancellation stays
            // silent.
            SignInError = ErrorTexts.For(caught);
        }
    }

    // ============ own ============

    public string OwnTitle => SettingsTexts.Welcome_OwnTitle;
    public string OwnDetail => SettingsTexts.Welcome_OwnDetail;
    public string ConsoleText => SettingsTexts.Welcome_KonduitConsole;
    public string KeyPlaceholder => SettingsTexts.Welcome_KeyPlaceholder;
    public string OtherProviderText => SettingsTexts.Welcome_OtherProvider;
    public string GoText => SettingsTexts.Welcome_Go;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    string key = "";

    [RelayCommand]
    void OpenConsole() => setup.Open("https://console.konduit.eu");

    // ============ other server ============

    public string OtherTitle => SettingsTexts.Welcome_OtherTitle;
    public string OtherDetail => SettingsTexts.Welcome_OtherDetail;
    public string ConnectText => SettingsTexts.Welcome_Connect;
    public string NamePlaceholder => SettingsTexts.Server_Name;
    public string AddressPlaceholder => SettingsTexts.Server_Address;
    public string ServerKeyPlaceholder => SettingsTexts.Server_Key;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    string serverName = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConnect))]
    string serverAddress = "";

    [ObservableProperty]
    string serverKey = "";

    // ============ both ============

    public bool CanConnect => !Busy && (Step == WelcomeStep.Other
        ? SettingsRules.ServerComplete(ServerName, ServerAddress)
        : Key.Trim().Length > 0);

    [RelayCommand]
    async Task Connect()
    {
        // The command is declared without a CanExecute, so this guard is what stops a second press
        // while Busy or with empty fields.
        if (!CanConnect) return;
        Busy = true;
        Error = null;

        // The others get their connection from the team server — see ConnectionsChanged.
        bool connected = false;

        try
        {
            var address = ServerAddress.Trim();
            // Only the Other step sends a name and address. An empty address picks the "konduit"
            // provider, and any address picks "openai". The Own and Team steps send the Own key.
            var body = Step == WelcomeStep.Other
                // No address at all means the bundled one — the same default the server uses.
                ? new Wire.Bodies.NewConnection(ServerName.Trim(), address.Length == 0 ? "konduit" : "openai",
                    address, ServerKey.Trim())
                : new Wire.Bodies.NewConnection("konduit", "konduit", "", Key.Trim());

            var connection = await setup.Api().AddConnectionAsync(body);

            // Confirmed — nothing typed belongs in a field any more, and what stays there is what
            // "adding" looked up would put it straight back.
            connected = true;
            Key = "";
            ServerKey = "";
            // Called inside the try, so a failed model lookup shows as Error like a failed add.
            // Connected is already true by then, so ConnectionsChanged does not repeat the offer
            // for the same connection.
            await OfferModels(connection.Id);
        }
        catch (Exception caught) when (caught is not OperationCanceledException)
        {
            Error = ErrorTexts.For(caught);
        }
        finally
        {
            Busy = false;
        }

        // A connection that did not come back keeps its place, so nothing would announce the
        // change — and the walk through connection, model and preferences would end here with
        // the screen never having moved on. But work another screen did while this one ran is
        // not a report of failure, so it is only continued where the connection really stands;
        // a connection that came back is offered from the change the store reports.
        if (!connected)
            ConnectionsChanged();
    }

    // ============ model ============

    public string ModelTitle => SettingsTexts.Welcome_ModelTitle;
    public string ModelLater => SettingsTexts.Welcome_ModelLater;
    public string NextText => SettingsTexts.Welcome_Next;
    public string RecommendedText => SettingsTexts.Model_Recommended;

    [ObservableProperty]
    IReadOnlyList<ModelRow> offered = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanFinish))]
    ModelRow? chosen;

    public bool CanFinish => Chosen is not null && !Busy;

    /// <summary>The connection an offer was made for, so the same one is not offered twice.</summary>
    string? offeredFor;

    /// <summary>
    /// Added from the panel users open, right after signing in, the connection appears here
    /// rather than in the answer to "Connect": walking the screen's own steps through that answer
    /// handed control back into the call mid-sentence and left "Next" with nothing under it.
    ///
    /// The same change also lands while the screen's own Connect is still running — and the offer
    /// was only ever made for "the first one known", so in that one order the connection went
    /// without its model screen. The store announces "before" and "after" as two changes, so
    /// catching one before the other is what happens all the time, not a corner case.
    /// </summary>
    void ConnectionsChanged()
    {
        // Only the first connection is ever offered. A change that leaves it in place ends at the
        // offeredFor check below, however often it is announced.
        var now = setup.State.Connections.FirstOrDefault()?.Id;

        // What was looked up before belongs to a connection the state no longer has — or to none
        // at all. Kept, it stops the walk ever offering the next one, and worked only for the
        // screens that happened to announce the change a second time once the offer had failed.
        if (now is null)
            offeredFor = null;

        // Busy covers both a running Connect and a running background offer, so neither starts a
        // second offer. Once on the model step, a later change never replaces the list being
        // chosen from.
        if (now is null || now == offeredFor || Busy || Step == WelcomeStep.Model)
            return;

        // Remembered before the offer is asked for, so an announcement arriving while it is
        // being answered cannot ask for it a second time.
        offeredFor = now;
        // The offer is started but not awaited here. It runs from a property-change handler or the
        // constructor, so a failure would otherwise go unseen.
        Working = OfferInBackground(now);
    }

    async Task OfferInBackground(string connection)
    {
        // Busy during a background offer also disables Connect and Back, so the screen cannot
        // leave the step the offer is about to replace.
        Busy = true;
        try { await OfferModels(connection); }
        catch (Exception caught) when (caught is not OperationCanceledException)
        {
            // Shown like a failed Connect, and forgotten so the next announcement can ask again.
            Error = ErrorTexts.For(caught);
            offeredFor = null;
        }
        finally { Busy = false; }
    }

    async Task OfferModels(string connection)
    {
        await setup.RefreshModelsAsync();

        // One connection is enough — with several, the first is offered again through the
        // ordinary model settings later.
        var all = SettingsRules.ModelsToOffer(connection, setup.State.Team, setup.Models);

        // None standing for this connection: there is no model to choose. Going on would show a
        // list that reuses the one already standing — a person who stands still offered no model.
        if (all.Count == 0)
        {
            // With no model to offer, the welcome ends here without a default model being set.
            setup.FinishWelcome();
            return;
        }

        Offered = all.Select(m => new ModelRow(m)).ToList();

        // Standing still is the same model by default — restarting must not have moved you. New
        // model, first of what was found.
        var preselected = SettingsRules.Preselected(all);
        // Chosen stays null when the preselected id is not among the rows. CanFinish then keeps
        // Finish disabled until a row is picked.
        Chosen = Offered.FirstOrDefault(r => r.Id == preselected);

        Go(WelcomeStep.Model);
    }

    [RelayCommand]
    async Task Finish()
    {
        // Read once before the await, so the id saved is the row selected when Finish was pressed.
        var chosen = Chosen;
        if (chosen is null) return;
        Busy = true;
        Error = null;
        try
        {
            await setup.Api().SetDefaultModelAsync(chosen.Id);
            // The welcome ends only after the default model is saved. On failure the model step
            // stays, with Error shown and the same choice still selected.
            setup.FinishWelcome();
        }
        catch (Exception caught) when (caught is not OperationCanceledException)
        {
            Error = ErrorTexts.For(caught);
        }
        finally
        {
            Busy = false;
        }
    }
}

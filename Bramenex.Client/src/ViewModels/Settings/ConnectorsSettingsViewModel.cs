/*
 * View model for a settings page that lists saved connectors and runs a drawer for adding new
 * ones. Each row's slow call goes through Run, which allows one call per connector id and redraws
 * the rows from the busy set and the stored sign-in errors. The adding drawer moves between a
 * suggestion/directory list, a manual form and a mailbox form. AddingUrl marks the single add in
 * flight and blocks leaving or starting another add. A watch on the shared state rebuilds rows,
 * suggestions and directory results whenever connectors or the team's connector policy change.
 */
using Bramenex.Client.Api;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Settings;

/// <summary>The saved services: each signed in separately, seen at once.</summary>
public sealed partial class ConnectorsSettingsViewModel : ObservableObject, IDisposable
{
    SettingsContext ctx;
    Watches watches = new Watches();
    /// <summary>
    /// Each command overwrites this with its latest task. Earlier calls keep running but are no
    /// longer exposed here.
    /// </summary>
    public Task Working { get; private set; } = Task.CompletedTask;
    /// <summary>
    /// Holds the ids with a call in flight. Run relies on HashSet.Add returning false to refuse a
    /// second call, and RowsNow reads it to mark a row busy.
    /// </summary>
    HashSet<string> busy = new HashSet<string>();
    /// <summary>
    /// Each message is stored with the connector object it was raised for. RowsNow shows it only
    /// while that object still compares equal to the current connector with the same id.
    /// </summary>
    Dictionary<string, (Connector, string)> loginErrors = new Dictionary<string, (Connector, string)> { };

    public ConnectorsSettingsViewModel(SettingsContext ctx)
    {
        this.ctx = ctx;
        Rows = RowsNow();
        Suggestions = SuggestionsNow();
        // Captured before the watch starts, so a Team change that leaves the connector policy
        // equal to the old one skips the rebuild.
        var policy = Policy;
        // The callback gets the name of the changed state property. Only "Connectors" and "Team"
        // matter here.
        watches.On(ctx.State, (p) => {
            if (p != "Connectors" && p != "Team")
            {
                return;
            }
            if (p == "Team" && Equals(policy, Policy))
            {
                return;
            }
            policy = Policy;
            Rows = RowsNow();
            OnPropertyChanged("HasPolicy");
            OnPropertyChanged("MailAllowed");
            Suggestions = SuggestionsNow();
            // Rebuilt from the cached search hits, so "already added" markers update without a new
            // directory request.
            Found = FoundNow(found);
        });
    }
    /// <summary>
    /// Cancels a directory search still waiting or running, so its results are not applied
    /// afterwards.
    /// </summary>
    public void Dispose() { watches.Dispose(); search?.Cancel(); search?.Dispose(); }

    public string EmptyText => SettingsTexts.Connectors_Empty;
    public string FooterText => SettingsTexts.Connectors_Footer;
    TeamConnectors Policy => ctx.State.Team?.Connectors;
    public bool HasPolicy => Policy != null;
    public string TeamNoteText => SettingsTexts.Connectors_TeamNote;
    /// <summary>
    /// With no team policy, mail is allowed.
    /// </summary>
    public bool MailAllowed => Policy?.Mail ?? true;
    public string AddConnectorText => SettingsTexts.Connectors_Add;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsEmpty))]
    public partial IReadOnlyList<ConnectorRow> Rows { get; private set; }

    public bool IsEmpty => Rows.Count == 0;
    [ObservableProperty]
    public partial string Error { get; private set; }

    List<ConnectorRow> RowsNow()
    {
        return new List<ConnectorRow>(ctx.State.Connectors.Select((c) => {
            // A fresh list is built on each call. Every row carries its busy flag, its stored
            // error, and a callback that sends permission changes through Run under the row's id.
            return new ConnectorRow(c, busy.Contains(c.Id), loginErrors.TryGetValue(c.Id, out var failure) && failure.Item1 == c ? failure.Item2 : null, (id, tool, permission) => SetPermission(id, tool, permission));
        }));
    }

    /// <summary>A single slow call per service: one in flight at a time, and the rows redraw
    /// when it ends, either way — the core told the truth first.</summary>
    async Task Run(string id, Func<Task> body)
    {
        // A second call for the same id returns at once and its body never runs. For example, a
        // double-click on Retry makes only one refresh request.
        if (!busy.Add(id))
        {
            return;
        }
        // The old error is cleared and the rows redrawn before the await, so the row shows as busy
        // with no stale message.
        loginErrors.Remove(id);
        Rows = RowsNow();
        try
        {
            await body();
        }
        catch (Exception caught) when (!(caught is OperationCanceledException))
        {
            // Exceptions that are not CoreException pass a null code to ConnectorError.
            // Cancellation is not caught, so the returned task ends canceled, but the finally
            // block still runs.
            Fail(id, SettingsRules.ConnectorError((caught as CoreException)?.Code));
        }
        finally
        {
            // Done in finally so the id is freed on success, failure and cancellation alike.
            // Otherwise the row would refuse every later call.
            busy.Remove(id);
            Rows = RowsNow();
        }
    }

    void Fail(string id, string text)
    {
        // If the connector was removed while the call ran, no error is recorded for it.
        var connector = ctx.State.Connectors.FirstOrDefault((c) => c.Id == id);
        if (connector != null)
        {
            loginErrors[id] = (connector, text);
        }
    }

    void SetPermission(string id, string tool, string permission)
    {
        // Because this goes through Run, a permission change made while another call for the same
        // connector is running is dropped.
        Working = Run(id, () => ctx.Setup.Api().SetToolPermissionAsync(id, tool, permission));
    }

    [RelayCommand]
    void CancelSignIn(ConnectorRow row) { Working = Run(row.Id, () => ctx.Setup.Api().EndConnectorLoginAsync(row.Id)); }

    [RelayCommand]
    void SignIn(ConnectorRow row) { Working = StartSignIn(row.Id); }

    /// <summary>Opens the browser and waits out the login.</summary>
    Task StartSignIn(string id)
    {
        // Sign-in failures are caught inside the body and worded by SignInFailure, so Run's
        // generic ConnectorError text is never used for them.
        return Run(id, async () => {
            try
            {
                await ctx.Setup.SignInConnectorAsync(id);
            }
            catch (Exception caught) when (!(caught is OperationCanceledException))
            {
                Fail(id, SettingsRules.SignInFailure(caught));
            }
        });
    }

    [RelayCommand]
    void Retry(ConnectorRow row)
    {
        Working = Run(row.Id, async () => {
            try
            {
                // Only CoreException is swallowed. Other failures still reach Run's handler and
                // show on the row.
                await ctx.Setup.Api().RefreshConnectorAsync(row.Id);
            }
            catch (CoreException)
            {
                // RefreshConnector throws yet records the failure: the stored status shows.
            }
        });
    }

    [RelayCommand]
    async Task Remove(ConnectorRow row)
    {
        // An empty SignIn string picks the plain removal wording. Any other value picks the
        // wording that mentions sign-in.
        var wording = row.Connector.SignIn.Length == 0 ? SettingsTexts.Connectors_RemoveMessage : SettingsTexts.Connectors_RemoveSignInMessage;
        var message = SettingsRules.Format(wording, row.Name);
        var confirm = new Confirmation(SettingsTexts.Connectors_RemoveTitle, message, SettingsTexts.Connectors_RemoveConfirm, true, true, null);
        // Declining the dialog leaves any earlier page error in place.
        if (!await ctx.Dialogs.ConfirmAsync(confirm))
        {
            return;
        }
        // Removal does not go through Run, so the busy set does not gate it. Its failure shows in
        // the page-level Error, not on the row.
        Error = null;
        try
        {
            await ctx.Setup.Api().DeleteConnectorAsync(row.Id);
        }
        catch (Exception caught) when (!(caught is OperationCanceledException))
        {
            Error = ErrorTexts.For(caught);
        }
    }

    public string AddTitle => SettingsTexts.Connectors_AddTitle;
    public string WhichText => SettingsTexts.Connectors_Which;
    public string OtherText => SettingsTexts.Connectors_Other;
    public string SearchPlaceholder => SettingsTexts.Connectors_Search;
    public string SearchDownText => SettingsTexts.Connectors_SearchDown;
    public string NothingFoundText => string.Format(SettingsTexts.Connectors_NothingFound, Query.Trim());
    public string ListFooter => SettingsTexts.Connectors_ListFooter;
    public string NamePlaceholder => SettingsTexts.Connectors_Name;
    public string AddressPlaceholder => SettingsTexts.Connectors_Address;
    public string KeyPlaceholder => SettingsTexts.Connectors_Key;
    public string KeyHint => SettingsTexts.Connectors_KeyHint;
    public string AddText => SettingsTexts.Connectors_AddButton;
    public string MailText => SettingsTexts.Connectors_Mail;
    public string MailAddressPlaceholder => SettingsTexts.Connectors_MailAddress;
    public string MailPasswordPlaceholder => SettingsTexts.Connectors_MailPassword;
    /// <summary>
    /// MailHint returns a pair: Item1 is the hint text, and Item2 blocks CanAddMail when true.
    /// </summary>
    public string MailHint => SettingsRules.MailHint(MailAddress).Item1;
    public string MailServersText => SettingsTexts.Connectors_MailServers;
    public string MailImapPlaceholder => SettingsTexts.Connectors_MailImap;
    public string MailSmtpPlaceholder => SettingsTexts.Connectors_MailSmtp;
    public string BackText => SettingsTexts.Connectors_Back;
    public string CancelText => SettingsTexts.Common_Cancel;

    [ObservableProperty]
    public partial bool IsAdding { get; private set; }

    /// <summary>
    /// Only closing the drawer resets it. Setting Query to "" here also cancels any directory
    /// search and clears its results through OnQueryChanged.
    /// </summary>
    partial void OnIsAddingChanged(bool value)
    {
        if (value)
        {
            return;
        }
        Current = Step.List;
        NewName = "";
        NewAddress = "";
        NewKey = "";
        AddError = null;
        Query = "";
        MailAddress = "";
        MailPassword = "";
        MailImap = "";
        MailSmtp = "";
        ShowServers = false;
    }

    public Task Adding { get; private set; } = Task.CompletedTask;

    enum Step
    {
        List,
        Other,
        Mail,
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowList), nameof(ShowOther), nameof(ShowMail))]
    private partial Step Current { get; set; }

    public bool ShowList => Current == Step.List;
    public bool ShowOther => Current == Step.Other;
    public bool ShowMail => Current == Step.Mail;

    /// <summary>The one service being added right now: there is only one step to wait on.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanAddOther), nameof(CanAddMail), nameof(CanLeave))]
    public partial string AddingUrl { get; private set; }

    [ObservableProperty]
    public partial string AddError { get; private set; }

    /// <summary>
    /// CancelAdding, BackToList, ChooseService and AddSuggested all check this, so the drawer
    /// cannot be left or a second add started while one is in flight.
    /// </summary>
    public bool CanLeave => AddingUrl == null;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanAddOther))]
    string newName = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanAddOther))]
    string newAddress = "";

    [ObservableProperty]
    string newKey = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanAddMail), nameof(MailHint))]
    string mailAddress = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanAddMail))]
    string mailPassword = "";

    [ObservableProperty]
    string mailImap = "";

    [ObservableProperty]
    string mailSmtp = "";

    [ObservableProperty]
    bool showServers;

    /// <summary>
    /// The address is trimmed before its length is checked, but the password is not. For example, a
    /// password of one space counts as filled.
    /// </summary>
    public bool CanAddMail => AddingUrl == null && MailAddress.Trim().Length > 0 && MailPassword.Length > 0 && !SettingsRules.MailHint(MailAddress).Item2;
    /// <summary>
    /// The key is optional, so name and address are enough.
    /// </summary>
    public bool CanAddOther => AddingUrl == null && NewName.Trim().Length > 0 && NewAddress.Trim().Length > 0;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSuggestions))]
    public partial IReadOnlyList<ServiceRow> Suggestions { get; private set; }

    public bool HasSuggestions => Suggestions.Count > 0;
    public string SuggestedText => SettingsTexts.Connectors_Suggested;

    bool IsAdded(string url)
    {
        // Uses SameService rather than plain string equality to decide whether a URL is already
        // saved.
        return ctx.State.Connectors.Any((c) => SettingsRules.SameService(c.Url, url));
    }

    /// <summary>A suggestion is one click: unlike a typed-in service it cannot be filled half.
    /// Its error sits here rather than in <see cref="AddError"/>.</summary>
    [ObservableProperty]
    public partial string SuggestionError { get; private set; }

    /// <summary>
    /// Remembers which suggestion failed, so SuggestionsNow can drop the message once that
    /// suggestion is no longer shown, for example after it has been added.
    /// </summary>
    string suggestionErrorUrl;

    List<ServiceRow> SuggestionsNow()
    {
        // Suggestions already saved are filtered out, so the second argument is always false. The
        // third marks the one being added, and the fourth is false here but true for directory
        // rows.
        var shown = new List<ServiceRow>(SettingsRules.SuggestedServices(Policy).Where((s) => !IsAdded(s.Url)).Select((s) => new ServiceRow(s, false, AddingUrl == s.Url, false)));
        if (!shown.Any((r) => r.Service.Url == suggestionErrorUrl))
        {
            SuggestionError = null;
        }
        return shown;
    }

    [RelayCommand]
    void StartAdding() { IsAdding = true; }

    [RelayCommand]
    void CancelAdding()
    {
        if (CanLeave) { IsAdding = false; }
    }

    [RelayCommand]
    void ChooseOther()
    {
        AddError = null;
        Current = Step.Other;
    }

    [RelayCommand]
    void ChooseMail()
    {
        AddError = null;
        Current = Step.Mail;
    }

    [RelayCommand]
    void BackToList()
    {
        if (!CanLeave)
        {
            return;
        }
        AddError = null;
        Current = Step.List;
        MailPassword = "";
    }

    [RelayCommand]
    void ChooseService(ServiceRow row)
    {
        if (row.CanAdd && CanLeave)
        {
            // A directory pick uses the same path as the manual form, but with no key and fromList
            // set.
            Adding = Add(row.Name, row.Service.Url, "", true);
        }
    }

    [RelayCommand]
    void AddSuggested(ServiceRow row)
    {
        if (CanLeave) { Adding = AddSuggestion(row.Name, row.Service.Url); }
    }

    /// <summary>
    /// Unlike Add, this never closes the drawer. A failure is shown under the suggestions as the
    /// name, a colon, and the error text.
    /// </summary>
    async Task AddSuggestion(string name, string url)
    {
        AddingUrl = url;
        SuggestionError = null;
        // Redrawn so the chosen suggestion shows as being added, since its row reads AddingUrl.
        Suggestions = SuggestionsNow();
        try
        {
            var connector = await ctx.Setup.Api().AddConnectorAsync(name, url, "");
            if (connector.SignIn == "needed")
            {
                Working = StartSignIn(connector.Id);
            }
        }
        catch (Exception caught) when (!(caught is OperationCanceledException))
        {
            suggestionErrorUrl = url;
            SuggestionError = name + ": " + SettingsRules.SuggestionAddError(caught);
        }
        finally
        {
            AddingUrl = null;
            // After a success the suggestion disappears only once the state lists the new
            // connector, because SuggestionsNow filters through IsAdded.
            Suggestions = SuggestionsNow();
        }
    }

    [RelayCommand]
    void AddOther()
    {
        // Values are trimmed before sending. A blank key becomes empty, which ConnectorAddError
        // treats as no key given.
        if (CanAddOther) { Adding = Add(NewName.Trim(), NewAddress.Trim(), NewKey.Trim(), false); }
    }

    [RelayCommand]
    void AddMail()
    {
        if (CanAddMail) { Adding = AddMailbox(); }
    }

    /// <summary>Unlike an ordinary connector, a mailbox is checked before it is written: a wrong
    /// password is something the form can say.</summary>
    async Task AddMailbox()
    {
        // The mailbox address doubles as the in-flight marker, blocking other adds and leaving,
        // and it is what gets sent.
        AddingUrl = MailAddress.Trim();
        AddError = null;
        try
        {
            await ctx.Setup.Api().AddMailboxAsync(AddingUrl, MailPassword, MailImap.Trim(), MailSmtp.Trim());
            // The drawer closes only on success. Closing clears the form, including the password.
            IsAdding = false;
        }
        catch (Exception caught) when (!(caught is OperationCanceledException))
        {
            AddError = SettingsRules.MailAddError(caught);
            // An "unreachable" failure reveals the server fields, so IMAP and SMTP hosts can be
            // typed in.
            if ((caught as CoreException)?.Code == "unreachable")
            {
                ShowServers = true;
            }
        }
        finally
        {
            AddingUrl = null;
        }
    }

    async Task Add(string name, string url, string key, bool fromList)
    {
        // Adding a service may open the browser for its own sign-in. That trip is separate from
        // this one and lands in Working, so the two cannot be told apart here by prompt text.
        AddingUrl = url;
        AddError = null;
        Suggestions = SuggestionsNow();
        try
        {
            var connector = await ctx.Setup.Api().AddConnectorAsync(name, url, key);
            // The drawer closes before any sign-in starts, so the browser trip runs from the
            // connector row, not the form.
            IsAdding = false;
            if (connector.SignIn == "needed")
            {
                Working = StartSignIn(connector.Id);
            }
        }
        catch (Exception caught) when (!(caught is OperationCanceledException))
        {
            AddError = SettingsRules.ConnectorAddError(caught, key.Length > 0, fromList);
            // A manual entry always returns to the form with its fields refilled. A directory pick
            // that fails with "unreachable" stays on the list with AddError set. Any other
            // directory failure moves to the form. NewKey keeps whatever was typed.
            if (!fromList || (caught as CoreException)?.Code != "unreachable")
            {
                // A refused key may be the typo the person needs to see; anything else is fixed
                // by the other service, and the fields go with the message.
                (NewName, NewAddress) = (name, url);
                Current = Step.Other;
            }
        }
        finally
        {
            AddingUrl = null;
            Suggestions = SuggestionsNow();
        }
    }

    // MARK: - Adding from the directory

    /// <summary>What the search got back, kept so a status change can redraw its rows without
    /// searching again.</summary>
    IReadOnlyList<DirectoryService> found = [];
    /// <summary>
    /// Replaced on every query change, after the previous source is canceled and disposed.
    /// </summary>
    CancellationTokenSource search;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(NothingFoundText))]
    string query = "";

    /// <summary>True while the request is still out: the drawer says so instead of waiting in
    /// silence.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(NothingFound), nameof(HasFound))]
    public partial bool Searching { get; private set; }

    /// <summary>True when the directory itself was not reachable, which is not the same as
    /// reaching it and hearing nothing.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(NothingFound), nameof(HasFound))]
    public partial bool SearchDown { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(NothingFound), nameof(HasFound))]
    public partial IReadOnlyList<ServiceRow> Found { get; private set; } = [];

    public bool HasFound => !Searching && Found.Count > 0;

    /// <summary>
    /// Uses the same three-character threshold as OnQueryChanged. For example, "ab" never reports
    /// nothing found, because no search runs.
    /// </summary>
    public bool NothingFound => !Searching && !SearchDown && Found.Count == 0 && Query.Trim().Length >= 3;

    List<ServiceRow> FoundNow(IReadOnlyList<DirectoryService> hits)
    {
        return new List<ServiceRow>(hits.Select((s) => new ServiceRow(s, IsAdded(s.Url), AddingUrl == s.Url, true)));
    }

    partial void OnQueryChanged(string value)
    {
        search?.Cancel();
        search?.Dispose();
        search = null;
        var q = value.Trim();
        SearchDown = false;
        // Short queries send no request and clear both the cached hits and the shown rows.
        if (q.Length < 3)
        {
            found = [];
            Found = [];
            Searching = false;
            return;
        }
        search = new CancellationTokenSource();
        Searching = true;
        Searched = Search(q, search.Token);
    }

    public Task Searched { get; private set; } = Task.CompletedTask;

    // A wait in the request, so typing again cancels it instead of racing it.
    async Task Search(string q, CancellationToken ct)
    {
        // Stays null when a CoreException is swallowed, which later sets SearchDown.
        IReadOnlyList<DirectoryService> hits = null;
        try
        {
            // The directory is a round trip out of the company: not one per keystroke.
            await ctx.Delay(TimeSpan.FromMilliseconds(400), ct);
            hits = await ctx.Setup.Api().SearchDirectoryAsync(q, ct);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (CoreException)
        {
            // The drawer says so, and still offers a service by hand.
        }
        // A newer query may cancel this one after the request has already returned. This check
        // keeps the older result from overwriting the newer state.
        if (ct.IsCancellationRequested)
        {
            return;
        }
        // Cached so the state watch can rebuild rows without searching again.
        found = hits ?? [];
        SearchDown = hits == null;
        Found = FoundNow(found);
        // Cleared last, after Found is set, so HasFound and NothingFound are evaluated against the
        // new results.
        Searching = false;
    }
}

using Bramenex.Client.Api;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels.Settings;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Bramenex.Client.Settings;

/// <summary>
/// Everything the settings page drives, as state: the models the core offers,
/// the sign-in being started, the team URL being typed.
/// </summary>
public sealed partial class SetupModel : ObservableObject, IDisposable
{
    public SetupModel(AppState state, IBrowser browser, IAppSettings settings, Func<string, string?>? environment = null)
    {
        State = state;
        this.browser = browser;
        this.settings = settings;
        // A caller can pass its own lookup in place of the process environment; TeamServer reads
        // through it.
        this.environment = environment ?? Environment.GetEnvironmentVariable;
        // Subscribes before the first UpdateWelcome, so a state that is already Ready with no
        // connections gets its welcome at once.
        state.PropertyChanged += OnStateChanged;
        state.StateReceived += OnStateReceived;
        UpdateWelcome();
    }

    public void Dispose()
    {
        // Unsubscribes so the shared AppState no longer holds this model, then disposes any
        // welcome still open.
        State.PropertyChanged -= OnStateChanged;
        State.StateReceived -= OnStateReceived;
        Welcome?.Dispose();
    }

    public AppState State { get; }
    public IAppSettings Settings => settings;

    /// The running core's client; throws recoverably while the core is down.
    public CoreApi Api() => State.Api
        ?? throw CoreException.CoreDown("core not running");

    /// <summary>The agents the active backend offers; empty while unknown.</summary>
    [ObservableProperty]
    public partial IReadOnlyList<ModelInfo> Models { get; private set; } = Array.Empty<ModelInfo>();

    /// <summary>
    /// Ask the core again what it offers now - e.g. after a second Ollama has
    /// been added on the connections page - and publish the answer if it changed.
    /// </summary>
    public async Task RefreshModelsAsync()
    {
        if (State.Api is not CoreApi api) return;
        // Each call takes a number, so an answer older than one already published is dropped: with
        // calls 1 and 2 in flight and 2 answering first, 1's answer is discarded.
        var asked = ++modelsAsked;
        try
        {
            var list = await api.ModelsAsync();
            if (asked < modelsTaken) return; // a newer answer already came in
            modelsTaken = asked;
            // Replaces the list only when it differs, so an unchanged answer raises no
            // PropertyChanged.
            if (!list.SequenceEqual(Models)) Models = list;
        }
        catch (CoreException) { }
    }

    private readonly IBrowser browser;
    private readonly IAppSettings settings;
    private readonly Func<string, string?> environment;
    private long modelsAsked;
    private long modelsTaken;

    /// True while the sign-in page is open and its result has not arrived yet.
    [ObservableProperty]
    public partial bool SigningIn { get; set; }

    /// The team server the field holds.
    public string TeamServerField
    {
        get => settings.Get(TeamServerKey);
        // Writes and notifies only on a real change.
        set { if (value != TeamServerField) { settings.Set(TeamServerKey, value); OnPropertyChanged(); } }
    }

    /// <summary>
    /// Precedence: BRAMENEX_TEAMS_URL, then the field, then the fallback; blank or whitespace-only
    /// values count as absent.
    /// </summary>
    public string TeamServer =>
        new List<string?>
        {
            environment("BRAMENEX_TEAMS_URL")?.Trim() ?? "",
            TeamServerField.Trim(),
        }.FirstOrDefault(s => s!.Length > 0) ?? "https://teams.example";

    public async Task StartTeamSignInAsync()
    {
        // Set before the await so the wait shows at once; on success it stays true until
        // OnStateReceived clears it.
        SigningIn = true;
        try
        {
            var url = BrowserUrls.Parse(await Api().TeamLoginAsync(TeamServer));
            if (url is null || !browser.Open(url))
            {
                // An address that does not parse or will not open surfaces as a CoreException with
                // the code "upstream", like a failure from the core.
                throw new CoreException("upstream", "the sign-in address cannot be opened");
            }
        }
        catch
        {
            // Any failure ends the wait before rethrowing, so the flag never sticks.
            SigningIn = false;
            throw;
        }
    }

    public void OpenTeamServer()
    {
        // The server the team is already linked to wins over the configured one.
        var linked = State.Team?.ServerURL;
        Open(linked is { Length: > 0 } ? linked : TeamServer);
    }

    public void Open(string url)
    {
        // An address that does not parse is ignored, and whether the browser opened is not
        // reported.
        if (BrowserUrls.Parse(url) is { } link) browser.Open(link);
    }

    /// A verdict from the sign-in means the wait is over, whatever it was -
    /// granted, denied, or abandoned.
    private void OnStateReceived(object? sender, EventArgs e) => SigningIn = false;

    /// Start signing in to a connection's subsystem; the browser takes over.
    public async Task SignInConnectorAsync(string id)
    {
        // Taken before the await, so a core that is down fails before the core is asked anything.
        var api = Api();
        var address = BrowserUrls.Parse(await api.ConnectorLoginAsync(id));
        if (address is not null && browser.Open(address)) return;

        // No page to sign in on: call the request off.
        try { await api.EndConnectorLoginAsync(id); } catch (CoreException) { }
        throw new InvalidOperationException("the sign-in address cannot be opened");
    }

    /// The account setup the app shows once, built as soon as there is something
    /// to do about it (the core up, no connection yet) and finished on demand.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsWelcoming))]
    public partial WelcomeViewModel? Welcome { get; private set; }

    /// True once the core is up and the welcome exists - until the core
    /// answers, the absence of connections cannot mean much.
    public bool IsWelcoming => Welcome is not null && State.Phase == CorePhase.Ready;

    public void FinishWelcome()
    {
        // Welcome is cleared before disposing, so IsWelcoming turns false and no observer reaches
        // the wizard through Welcome after disposal.
        var wizard = Welcome;
        Welcome = null;
        wizard?.Dispose();
    }

    private void OnStateChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // IsWelcoming also reads Phase, which NotifyPropertyChangedFor does not cover, so it is
        // raised here by hand.
        if (e.PropertyName is nameof(AppState.Phase) or nameof(AppState.Connections)) UpdateWelcome();
        if (e.PropertyName == nameof(AppState.Phase)) OnPropertyChanged(nameof(IsWelcoming));
    }

    private void UpdateWelcome()
    {
        // Only creates: a connection arriving later leaves an existing welcome in place; only
        // FinishWelcome removes it.
        if (Welcome is null && State.Phase == CorePhase.Ready && State.Connections.Count == 0)
        {
            Welcome = new WelcomeViewModel(this);
        }
    }

    public const string TeamServerKey = "teamServerURL";
    public const string AppearanceKey = "appearance";
}

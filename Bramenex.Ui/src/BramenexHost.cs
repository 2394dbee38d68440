using System.Collections;
using Avalonia;
using Bramenex.Client.Agents;
using Bramenex.Client.Audio;
using Bramenex.Client.Chats;
using Bramenex.Client.Core;
using Bramenex.Client.Background;
using Bramenex.Client.Meetings;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.State;
using Bramenex.Client.Updates;
using Bramenex.Client.ViewModels;
using Bramenex.Client.ViewModels.Chats;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.ViewModels.Routines;
using Bramenex.Client.ViewModels.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bramenex.Ui;

/// <summary>
/// The host every start goes through: the process environment, loggers from the registered
/// provider, the services the window resolves, and the run of the desktop lifetime with the core
/// beside it.
/// </summary>
public static class BramenexHost
{
    /// <summary>How long the core gets to end on quit before it is killed.</summary>
    private static readonly TimeSpan StopGrace = TimeSpan.FromSeconds(3);

    /// <summary>The process environment, read once; names ignore case on Windows as the system does.</summary>
    public static IReadOnlyDictionary<string, string> EnvironmentNow() =>
        Environment.GetEnvironmentVariables().Cast<DictionaryEntry>()
            .ToDictionary(e => (string)e.Key, e => e.Value as string ?? "",
                OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

    /// <summary>A logger from the registered provider; silent when none is registered.</summary>
    public static ILogger Logger(IServiceProvider services, string category) =>
        services.GetService<ILoggerProvider>()?.CreateLogger(category) ?? NullLogger.Instance;

    /// <summary>Everything the window and its pages resolve, over what the caller registered:
    /// CoreOptions, the core's process host, the platform services.</summary>
    public static IServiceCollection AddBramenex(this IServiceCollection services)
    {
        services.AddSingleton<IUiDispatcher, AvaloniaUiDispatcher>();
        services.AddSingleton(sp => new AppState(sp.GetRequiredService<IUiDispatcher>()));
        services.AddSingleton<Navigator>();
        services.AddSingleton<INavigator>(sp => sp.GetRequiredService<Navigator>());
        services.AddSingleton<LiveAnnouncer>();
        services.AddSingleton<IAnnouncer>(sp => sp.GetRequiredService<LiveAnnouncer>());
        services.AddSingleton<IDialogs, AvaloniaDialogs>();
        services.AddSingleton<IFilePicker, AvaloniaFilePicker>();
        services.AddSingleton<IChatFilePicker, AvaloniaChatFilePicker>();
        services.AddSingleton<IAppearance, AvaloniaAppearance>();
        // The client's own settings live in the data dir, beside its logs.
        services.AddSingleton<IAppSettings>(sp =>
            new JsonFileSettings(Path.Combine(DataDir(sp), "app", "settings.json")));

        //core — one supervisor for the process, one session for the connection
        services.AddSingleton<ICoreSupervisor>(sp => new CoreSupervisor(
            sp.GetRequiredService<CoreOptions>(), sp.GetRequiredService<ICoreProcessHost>(),
            sp.GetService<ISecretsKeyStore>(), sp.GetService<IDataDirGuard>(), Logger(sp, "coworkd")));
        services.AddSingleton(sp => new CoreSession(sp.GetRequiredService<ICoreSupervisor>(),
            sp.GetRequiredService<AppState>(), sp.GetRequiredService<IUiDispatcher>(), log: Logger(sp, "core")));
        services.AddSingleton<ICoreControl>(sp => sp.GetRequiredService<CoreSession>());

        //chats
        services.AddSingleton(sp => new ChatsModel(sp.GetRequiredService<AppState>(), sp.GetRequiredService<INavigator>()));
        services.AddSingleton(sp => new ChatContext(sp.GetRequiredService<ChatsModel>(), sp.GetRequiredService<IDialogs>())
        {
            Files = new ChatFileServices(sp.GetRequiredService<IChatFilePicker>(), sp.GetRequiredService<IFileShell>(),
                DataDir(sp), sp.GetService<IPdfPages>(), sp.GetService<ILockedPages>()),
            Setup = sp.GetRequiredService<SetupModel>(),
            Announcer = sp.GetRequiredService<IAnnouncer>(),
            Picker = sp.GetRequiredService<IFilePicker>(),
            Settings = sp.GetRequiredService<IAppSettings>(),
        });

        //meetings — recordings go to the meetings folder in the data dir
        services.AddSingleton(sp => new MeetingsModel(sp.GetRequiredService<AppState>(), sp.GetRequiredService<INavigator>(),
            sp.GetRequiredService<IRecorder>(), sp.GetRequiredService<IAudioDevices>(), sp.GetRequiredService<IAppSettings>(),
            sp.GetRequiredService<ISleepGuard>(), Path.Combine(DataDir(sp), "meetings")));
        services.AddSingleton(sp => new MeetingContext(sp.GetRequiredService<MeetingsModel>(), sp.GetRequiredService<INavigator>(),
            sp.GetRequiredService<IDialogs>(), sp.GetRequiredService<IFilePicker>(), sp.GetRequiredService<IShell>(),
            sp.GetRequiredService<IAudioDevices>(), sp.GetRequiredService<IAppSettings>(),
            sp.GetRequiredService<Func<IAudioPlayer>>(), DataDir(sp))
        {
            Chats = sp.GetRequiredService<ChatContext>(),
            Panes = sp.GetRequiredService<SettingsContext>().Pane,
        });
        services.AddSingleton(sp => new QuitGuard(sp.GetRequiredService<MeetingsModel>(), sp.GetRequiredService<IDialogs>()));
        services.AddSingleton(sp => new MeetingAnnouncer(sp.GetRequiredService<MeetingsModel>(), sp.GetRequiredService<IAnnouncer>()));

        //settings — the welcome and the panes
        services.AddSingleton(sp => new SetupModel(sp.GetRequiredService<AppState>(), sp.GetRequiredService<IBrowser>(),
            sp.GetRequiredService<IAppSettings>()));
        services.AddSingleton(sp => new SettingsContext(sp.GetRequiredService<SetupModel>(), sp.GetRequiredService<IDialogs>(),
            sp.GetRequiredService<IAppearance>(), sp.GetRequiredService<IStartAtLogin>())
        {
            Updates = () => sp.GetService<IUpdateService>() is { } updates
                ? new UpdatesViewModel(updates, sp.GetRequiredService<IUiDispatcher>()) : null,
            TrayIcon = () => sp.GetService<ITraySupport>()?.Available ?? true,
        });

        //agents
        services.AddSingleton(sp => new AgentContext(sp.GetRequiredService<AppState>(), sp.GetRequiredService<INavigator>(),
            sp.GetRequiredService<IDialogs>(), new ChatViewStarter(sp.GetRequiredService<ChatsModel>()),
            sp.GetRequiredService<IFilePicker>()));

        //the shell — each route to its area's page, settings with its panes
        services.AddSingleton(sp =>
        {
            var chats = sp.GetRequiredService<ChatContext>();
            var meetings = sp.GetRequiredService<MeetingContext>();
            var routines = sp.GetRequiredService<RoutinesContext>();
            var agents = sp.GetRequiredService<AgentContext>();
            return new ShellViewModel(sp.GetRequiredService<AppState>(), sp.GetRequiredService<INavigator>(),
                sp.GetRequiredService<ICoreControl>(), sp.GetRequiredService<Bramenex.Client.ViewModels.IAppLifetime>(),
                pages: route => route switch
                {
                    Route.NewChat or Route.Chat => chats.Page(route),
                    Route.Meetings or Route.Meeting or Route.Settings => meetings.Page(route),
                    Route.Routines => routines.Page(route),
                    Route.Agents => agents.Page(route),
                    _ => null,
                },
                setup: sp.GetRequiredService<SetupModel>())
            {
                Announcer = sp.GetRequiredService<LiveAnnouncer>(),
                ChatActions = chats,
                Settings = sp.GetRequiredService<IAppSettings>(),
            };
        });
        services.AddSingleton<MainWindow>();
        services.AddSingleton<Bramenex.Client.ViewModels.IAppLifetime>(sp => new AvaloniaAppLifetime(sp));
        return services.AddBramenexBackground();
    }

    /// <summary>Runs the desktop lifetime until quit; the window, the tray, the core, the update prompt and
    /// the saved appearance are joined once the framework is up. Returns the exit code.</summary>
    public static int Run(AppBuilder builder, IServiceProvider services, string[] args)
    {
        var core = services.GetRequiredService<CoreSession>();
        IDisposable? background = null;
        UpdatePrompt? prompt = null;
        App.StartHidden = StartAtLoginCommand.LaunchedAtLogin(args);
        App.CreateMainWindow = () =>
        {
            // The saved appearance before the first frame, so the window never flashes the other theme.
            services.GetRequiredService<IAppearance>().Apply(
                services.GetRequiredService<IAppSettings>().Get(SetupModel.AppearanceKey));
            var window = services.GetRequiredService<MainWindow>();
            // Meeting progress is spoken from here on; nothing else asks for the announcer.
            services.GetRequiredService<MeetingAnnouncer>();
            background = BackgroundHost.Start(services, out _);
            prompt = services.GetService<UpdatePrompt>();
            if (prompt is not null) window.Opened += (_, _) => prompt.WindowShown();
            core.Start();
            return window;
        };
        try
        {
            return builder.StartWithClassicDesktopLifetime(args);
        }
        finally
        {
            background?.Dispose();
            prompt?.Dispose();
            // The core goes with the window: its stdin is closed, and it is killed past the grace.
            core.StopAsync(StopGrace).GetAwaiter().GetResult();
        }
    }

    private static string DataDir(IServiceProvider sp) => sp.GetRequiredService<CoreOptions>().DataDir;
}

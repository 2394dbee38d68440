using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Navigation;

namespace Bramenex.Client.ViewModels;

public abstract class PageViewModel : ObservableObject
{
    public abstract string Title { get; }
}

public sealed class HomePageViewModel : PageViewModel
{
    /// <summary>
    /// The landing page, welcoming the user back by name. The greeting line is plain data handed in by
    /// the caller; the nav's new-chat action is empty by default so pages stay testable headless.
    /// </summary>
    public HomePageViewModel(string greeting, Action? newChat = null)
    {
        Greeting = greeting;
        // The no-op fallback keeps the command non-null and always executable.
        NewChatCommand = new RelayCommand(newChat ?? (() => { }));
    }

    // Home shows the greeting line, so Title — the window title and nav caption — stays just "Bramenex".
    public override string Title => "Bramenex";
    public string Greeting { get; }
    public string Hint => Texts.Home_Hint;

    /// <summary>The composer carries intent; "new chat" is secondary chrome.</summary>
    public string NewChatText => Texts.Nav_NewChat;

    public IRelayCommand NewChatCommand { get; }

    /// <summary>
    /// The greeting line with the account's first name appended, if there is one. `hour` is
    /// 0–23; the name is plain data from the account block.
    /// </summary>
    public static string GreetingFor(int hour, string name)
    {
        // Hours 5–10 are morning and 11–17 day; everything else, including 0–4 and values outside
        // 0–23, falls to evening.
        var greeting = hour is >= 5 and < 11 ? Texts.Greeting_Morning
                     : hour is >= 11 and < 18 ? Texts.Greeting_Day
                     : Texts.Greeting_Evening;
        // A null separator splits on any whitespace and empty entries are dropped, so "  first
        // last" yields "first"; an empty or all-whitespace name yields null and the bare greeting.
        var first = name.Split((char[]?)null, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        return first is null ? greeting : $"{greeting}, {first}";
    }
}

/// <summary>
/// Stand-in for pages that have no view of their own yet, so the shell's navigation has somewhere to
/// land.
/// </summary>
public sealed class PlaceholderPageViewModel : PageViewModel
{
    public PlaceholderPageViewModel(string title) => Title = title;

    public override string Title { get; }

    public string Text => PlatformTexts.PagePlaceholder(null);
}

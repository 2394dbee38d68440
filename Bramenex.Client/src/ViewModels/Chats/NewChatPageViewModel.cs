using Bramenex.Client.Navigation;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Chats;

// Pushed on top of the home page: a chat being created. Its view is a busy box until the model answers.
// Creation failing is the one thing this page is for: the error shows, and a retry puts the busy box back.
/// <summary>A chat being created: an empty box until the model answers, and the error it pops with.</summary>
public sealed partial class NewChatPageViewModel : PageViewModel {
    private readonly ChatContext ctx;

    public NewChatPageViewModel(ChatContext ctx) {
        this.ctx = ctx;
        // Creation starts with the page; Creating holds that attempt.
        Creating = Create();
    }

    public override string Title => Texts.Nav_NewChat;

    public Task Creating { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Busy), nameof(Failed))]
    public partial string? Error { get; private set; }

    public bool Busy => Error == null;
    public bool Failed => Error != null;
    public string RetryText => ChatTexts.Chat_Retry;

    private async Task Create() {
        // Clearing Error flips Busy back on, so a retry shows the busy box again.
        Error = null;
        // The page just arrived: the box shows first; the creation follows a turn behind, so the app thread
        // is free to build the page before the answer lands.
        await Task.Yield();
        // If navigation moved on during the yield, no chat is created.
        if (ctx.Nav.Current is not Route.NewChat) return;
        if (!await ctx.Model.NewChatAsync()) {
            // The model's alert moves into this page's Error and is cleared there; Error_Other
            // covers a failure without one.
            Error = ctx.Model.Alert ?? Texts.Error_Other;
            ctx.Model.Alert = null;
        }
    }

    [RelayCommand]
    private void Retry() => Creating = Create();
}

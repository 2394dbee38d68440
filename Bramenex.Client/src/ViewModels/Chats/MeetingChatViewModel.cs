using System.Threading.Tasks;
using Bramenex.Client.Api;
using Bramenex.Client.Chats;
using Bramenex.Client.Platform;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>The chat assistant beside a meeting: opens the meeting's thread, offers examples for the current mode, and lets the conversation be cleared or the panel closed.</summary>
public sealed partial class MeetingChatViewModel : ObservableObject, IDisposable {
	private readonly ChatContext ctx;
	private readonly Func<Meeting?> meeting;
	private readonly Action<string> select;
	/// <summary>Null when clicking a source makes no sense.</summary>
	private readonly Action<IReadOnlyList<int>>? cite;
	private bool disposed;
	private readonly Action changed;

	public MeetingChatViewModel(ChatContext ctx, string meetingId, Func<Meeting?> meeting, Action<string> select, Action<IReadOnlyList<int>>? cite, Action changed) {
		this.ctx = ctx; this.meeting = meeting; this.select = select; this.cite = cite; this.changed = changed;
		MeetingId = meetingId;
		// The mode falls back to Ask when there is no meeting yet or the rules give no mode for
		// it.
		Mode = (Current is { } current ? MeetingChatRules.Mode(current) : null) ?? MeetingChatMode.Ask;
		ctx.State.ChatActivity += OnActivity;
		Opening = Open();
	}

	/// <summary>Stop listening and let the open chat go.</summary>
	public void Dispose() {
		// Set first, so an Open still awaiting and a late Failed callback drop their results
		// instead of touching a disposed view model.
		disposed = true;
		ctx.State.ChatActivity -= OnActivity;
		Chat?.Dispose(); Chat = null;
	}

	/// <summary>Tell the meeting it changed when a field or summary tool call of this chat has finished.</summary>
	private void OnActivity(object? _, CoreEvent e) {
		// Only message events from this view model's own thread count. While no chat is open,
		// Chat?.ChatId is null, so events carrying a chat id are ignored.
		if (e is not MessageEvent { Message: var message } activity || activity.ChatId != Chat?.ChatId) return;
		if (message.ToolCalls.Any(c => (c.Name is "set_field" or "set_summary") && c.Status == ToolCallStatus.Done)) changed();
	}

	public string MeetingId { get; }

	/// <summary>Whether a clicked source means anything here; decides whether the answers offer the button.</summary>
	public bool Cites => cite != null;

	private Meeting? Current => meeting();

	[ObservableProperty, NotifyPropertyChangedFor(nameof(Intro), nameof(Examples))]
	public partial MeetingChatMode Mode { get; private set; }

	[ObservableProperty, NotifyPropertyChangedFor(nameof(HasChat), nameof(Busy))]
	public partial ChatViewModel? Chat { get; private set; }

	public bool HasChat => Chat != null;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(HasError), nameof(Busy))]
	public partial string? Error { get; private set; }

	public bool HasError => Error != null;

	/// <summary>
	/// True only while an open is in flight: no chat has arrived and no error has been set.
	/// </summary>
	public bool Busy => Chat == null && Error == null;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(HasActionError))]
	public partial string? ActionError { get; private set; }

	public bool HasActionError => ActionError != null;

	[RelayCommand]
	private void DismissActionError() => ActionError = null;

	/// <summary>The task that opens the thread.</summary>
	public Task Opening { get; private set; }

	public string Title => ChatTexts.MeetingChat_Title;

	public string Intro => MeetingChatRules.Intro(Mode);

	public string ExamplesHeading => ChatTexts.MeetingChat_Examples;

	public IReadOnlyList<ChatExample> Examples => MeetingChatRules.Examples(Mode, Current?.Fields.Count > 0);

	public string RetryText => ChatTexts.MeetingChat_Retry;

	public string MoreText => ChatTexts.Chat_More;

	public string ClearText => ChatTexts.MeetingChat_Clear;

	public string CloseText => ChatTexts.MeetingChat_Close;

	/// <summary>Whether the conversation can go: loaded, and nothing mid-flight.</summary>
	public bool CanClear => Chat is { Running: false, Waiting: false };

	/// <summary>Re-read the meeting's mode and refresh the chat's changes.</summary>
	public void Update() {
		// Unlike the constructor, a null mode from the rules keeps the current mode rather than
		// falling back to Ask.
		if (Current is { } current && MeetingChatRules.Mode(current) is { } mode) Mode = mode;
		Chat?.RefreshChanges();
	}

	private async Task Open() {
		Error = null;
		try {
			var opened = await ctx.Model.OpenMeetingChatAsync(MeetingId, () => !disposed);
			// The panel may have been disposed while awaiting. In that case no ChatViewModel is
			// built, so nothing leaks subscriptions.
			if (opened == null || disposed) return;
			var hooks = new MeetingHooks(() => Current?.Fields ?? [], select, cite, Failed);
			var chat = new ChatViewModel(ctx, opened.Id, hooks);
			// The chat's Running and Waiting feed CanClear, so their changes are re-raised here
			// for the Clear button to follow.
			chat.PropertyChanged += (_, e) => { if (e.PropertyName is nameof(ChatViewModel.Running) or nameof(ChatViewModel.Waiting)) OnPropertyChanged(nameof(CanClear)); };
			Chat = chat;
			// CanClear also depends on Chat itself, which its property notifications do not cover.
			OnPropertyChanged(nameof(CanClear));
		} catch (Exception e) when (e is CoreException or OperationCanceledException) {
			// Only these two exception kinds become an Error; any other exception faults the
			// Opening task. The rules' wording takes precedence over the generic text.
			if (!disposed) Error = MeetingChatRules.Error(e) ?? ErrorTexts.For(e);
		}
	}

	[RelayCommand]
	private void Retry() => Opening = Open();

	[RelayCommand]
	private void UseExample(ChatExample example) { if (example != null && Chat != null) Chat.Composer.Text = example.Text; }

	/// <summary>Deletes the conversation after confirmation and opens a fresh thread.</summary>
	[RelayCommand]
	private async Task Clear() {
		if (Chat is not { } chat || !CanClear) return;
		var confirmation = new Confirmation(ChatTexts.MeetingChat_ClearTitle, ChatTexts.MeetingChat_ClearMessage, Texts.Common_Delete, Destructive: true);
		if (!await ctx.Dialogs.ConfirmAsync(confirmation)) return;
		ActionError = null;
		// A failed delete reports through Failed and keeps the current chat open.
		if (!await ctx.Model.DeleteAsync(chat.ChatId, Failed) || disposed) return;
		// Chat is cleared before disposing it, so bindings never see a disposed chat. Busy turns
		// true until the new thread opens.
		Chat = null;
		chat.Dispose();
		Opening = Open();
	}

	/// <summary>Hides the panel without disposing the chat.</summary>
	[RelayCommand]
	private void Close() => ctx.Model.MeetingChatShown = false;

	private void Failed(string text) { if (!disposed) ActionError = text; }
}

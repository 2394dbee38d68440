using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;
using Bramenex.Client.State;
using Bramenex.Client.Wire;
using System.Windows.Input;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>Rows of the chat timeline.</summary>
public abstract class ChatRowViewModel(string id) : ObservableObject, IDisposable {
	/// <summary>
	/// Runs in registration order on Unfollow.
	/// </summary>
	private readonly List<Action> undo = [];

	public string Id { get; } = id;

	public virtual void Dispose() { }

	/// <summary>Relay the message's own changes to the row; the subscription is dropped again in Unfollow.</summary>
	protected void Follow(MessageItem item, Action<string> changed) {
		// The handler is kept in a local so the very same delegate can be removed later.
		PropertyChangedEventHandler h = (_, e) => changed(e.PropertyName!);
		item.PropertyChanged += h;
		undo.Add(() => item.PropertyChanged -= h);
	}

	/// <summary>Register an action to run in Unfollow.</summary>
	protected void Undo(Action undoIt) => undo.Add(undoIt);

	protected void Unfollow() {
		// Cleared so a second Unfollow runs nothing twice.
		foreach (var undoIt in undo) undoIt(); undo.Clear();
	}
}

/// <summary>One message from the person: its words, its attachments, and the skills it names.</summary>
public sealed class UserRowViewModel : ChatRowViewModel {
	public UserRowViewModel(MessageItem item, ChatContext ctx, string chatId) : base("u:" + item.Id) {
		Text = item.Text ?? "";
		Attachments = item.Attachments.Select(a => new SentAttachmentViewModel(ctx, chatId, a)).ToList();
		Skills = string.Join(", ", item.Skills.Select(s => s.Title.Length > 0 ? s.Title : s.Id));
	}

	public string Text { get; }

	public bool HasText => Text.Length > 0;

	public IReadOnlyList<SentAttachmentViewModel> Attachments { get; }

	public bool HasAttachments => Attachments.Count > 0;

	public override void Dispose() { foreach (var attachment in Attachments) attachment.Dispose(); base.Dispose(); }

	/// <summary>The titles of the skills the message names.</summary>
	public string Skills { get; }

	public bool HasSkills => Skills.Length > 0;

	public string SkillsHelp => ChatTexts.Message_Skills;
}

/// <summary>One message from the meeting's assistant.</summary>
public sealed partial class AnswerRowViewModel : ChatRowViewModel {
	private readonly MessageItem item;
	private readonly AppState state;
	private readonly bool citations;
	private IReadOnlyList<MdBlock>? blocks;

	/// <param name="cite">The chat's click-on-a-source command; null where a clicked source means nothing.</param>
	public AnswerRowViewModel(MessageItem item, AppState state, ICommand? cite) : base("t:" + item.Id) {
		this.item = item; this.state = state; citations = cite != null; CiteCommand = cite;
		// A text change drops the cached blocks. Blocks is raised only when settled, because it
		// stays empty while streaming and Streaming raises it itself when that flips.
		Follow(item, p => { if (p == nameof(MessageItem.Usage)) { OnPropertyChanged(nameof(ShowUsage)); OnPropertyChanged(nameof(UsageLine)); OnPropertyChanged(nameof(UsageName)); } if (p == nameof(MessageItem.Text)) { blocks = null; OnPropertyChanged(nameof(Text)); if (!Streaming) OnPropertyChanged(nameof(Blocks)); } });
		PropertyChangedEventHandler settings = (_, e) => { if (e.PropertyName == nameof(AppState.MeetingSettings)) OnPropertyChanged(nameof(ShowUsage)); };
		// The row subscribes to the shared AppState, so this handler must be detached through
		// Unfollow in Dispose.
		state.PropertyChanged += settings; Undo(() => state.PropertyChanged -= settings);
	}

	public override void Dispose() => Unfollow();

	public string Text => item.Text.Trim();

	[ObservableProperty, NotifyPropertyChangedFor(nameof(Blocks), nameof(Settled), nameof(ShowUsage))]
	public partial bool Streaming { get; set; }

	public bool Settled => !Streaming;

	public bool ShowUsage => !Streaming && state.MeetingSettings.Expert && item.Usage != null;

	public string UsageLine => item.Usage is { } usage ? Bramenex.Client.Meetings.MeetingTexts.UsageLine(usage) : "";

	public string UsageName => Bramenex.Client.Meetings.MeetingTexts.Format(Texts.Usage_LineName, UsageLine);

	/// <summary>The rendered runs of the answer; empty while it streams.</summary>
	public IReadOnlyList<MdBlock> Blocks => Streaming ? [] : blocks ??= Markdown.Blocks(Text, citations);

	/// <summary>Opens the chat's source on click; null offers no press.</summary>
	public ICommand? CiteCommand { get; }
}

/// <summary>One call in an answer's steps: its name, where it worked or what failed, and - opened from the line - the arguments it was given and the result it got.</summary>
public sealed partial class StepLineViewModel : ObservableObject {
	private readonly ToolCall call;
	private readonly HashSet<string> open;

	public StepLineViewModel(ToolCall call, IReadOnlyList<Connector> connectors, bool queued, bool routine, HashSet<string> open) {
		this.call = call; this.open = open;
		Label = ChatRules.Label(call, connectors, queued, routine);
		AtWork = ChatRules.AtWork(call, queued);
		// Pending takes precedence; Failed and Denied both count as failed; every other status is
		// normal.
		Tone = call.Status == ToolCallStatus.Pending ? StepTone.Waiting : call.Status is ToolCallStatus.Failed or ToolCallStatus.Denied ? StepTone.Failed : StepTone.Normal;
		// All connector tools share one icon, while other tools are keyed by their tool name.
		Icon = call.Status == ToolCallStatus.Pending ? "Waiting" : call.IsConnector ? "Connector" : call.Name;
		Checked = call.Check?.Allowed ?? false;
		CheckReason = call.Check?.Reason ?? "";
		// Only denied calls of a routine carry a concern.
		Concern = routine && call.Status == ToolCallStatus.Denied ? StepsRowViewModel.ConcernOf(call) : null;
		Places = PlacesOf(call);
		Arguments = call.IsConnector ? ChatRules.PrettyJson(call.Arguments) : null;
		Result = ChatRules.Result(call);
		// A line opens only when the call has run to a showable state and there is something to
		// show.
		HasDetails = call.Status is not (ToolCallStatus.Pending or ToolCallStatus.Denied or ToolCallStatus.Cancelled) && (call.IsConnector || Places.Count > 0 || Result != null);
	}

	/// <summary>
	/// The open set is handed in from outside, so a line's open state is keyed by call id and
	/// outlives this view model.
	/// </summary>
	private string Key => "c:" + call.Id;

	public string Label { get; }

	/// <summary>The name read out: the label, and when the call carried a permission check, that it was checked.</summary>
	public string AccessibleName => Checked ? Label + " · " + CheckedText : Label;

	public bool AtWork { get; }

	public bool Idle => !AtWork;

	public StepTone Tone { get; }

	public bool Failed => Tone == StepTone.Failed;

	public bool Waits => Tone == StepTone.Waiting;

	public string Icon { get; }

	/// <summary>Whether the call's permission check allowed it.</summary>
	public bool Checked { get; }

	public string CheckedText => ChatTexts.Step_Checked;

	/// <summary>The reason the permission check gave.</summary>
	public string CheckReason { get; }

	public string? Concern { get; }

	/// <summary>Where the call worked: a fetch's address, the folder a file tool worked in, or both ends of a move; nothing for a connector's own tools.</summary>
	public IReadOnlyList<string> Places { get; }

	public bool HasPlaces => Places.Count > 0;

	/// <summary>The arguments the model put to a connector's own tool, pretty-printed.</summary>
	public string? Arguments { get; }

	public string ArgumentsHeading => ChatTexts.Step_Arguments;

	public StepResult? Result { get; }

	/// <summary>Whether the line opens at all.</summary>
	public bool HasDetails { get; }

	/// <summary>
	/// A key left in the set does not open a line that has no details.
	/// </summary>
	public bool IsOpen => HasDetails && open.Contains(Key);

	[RelayCommand]
	private void Toggle() {
		if (!HasDetails) return;
		// Remove returns false when the key was absent, which turns this into a toggle.
		if (!open.Remove(Key)) open.Add(Key);
		OnPropertyChanged(nameof(IsOpen));
	}

	private static IReadOnlyList<string> PlacesOf(ToolCall c) {
		// For web_fetch the Content is the address. It is checked before the path test, so it
		// shows even when Path is empty.
		if (!c.IsConnector && c.Name == "web_fetch" && c.Content.Length > 0) return [c.Content];
		if (c.IsConnector || c.Path.Length == 0) return [];
		// A move without a destination falls through to the default and shows only the source's
		// folder. list_files shows its path as given, and other file tools show the containing
		// folder.
		return c.Name switch {
			"list_files" => [string.Format(ChatTexts.Step_In, c.Path)],
			"move_file" when c.To.Length > 0 => [string.Format(ChatTexts.Step_From, c.Path), string.Format(ChatTexts.Step_To, c.To)],
			_ => [string.Format(ChatTexts.Step_In, ChatRules.Folder(c.Path))],
		};
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.Meetings;

/// <summary>
/// The words on the board while a meeting is being recorded. It keeps as few
/// of them as it can and never gives back one it has dropped. Once nothing
/// has been heard for thirty seconds, or the last three pieces were unsure,
/// it says so.
/// </summary>
public sealed partial class LivePreview : ObservableObject
{
	public const double QuietSeconds = 30;

	public const int Kept = 6;

	// An outage is counted as an outage, not as silence.
	private readonly Queue<bool> lastUnsure = new(capacity: 3);

	private readonly Action<bool> remember;

	private IReadOnlyList<LivePiece> pieces = Array.Empty<LivePiece>();

	private double lastWordsAt;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(WordsShown), nameof(ToggleText))]
	private bool hidden;

	private bool hint;

	/// <param name="hidden">the setting as it was remembered</param>
	/// <param name="remember">called with the new setting when it changes</param>
	public LivePreview(bool hidden, Action<bool> remember)
	{
		// Set before remember is assigned, so the remembered setting is not written back while the
		// object is built.
		Hidden = hidden;
		this.remember = remember;
	}

	public IReadOnlyList<LivePiece> Pieces
	{
		get => pieces;
		private set
		{
			// A list built by Add is always a new object, so each added piece notifies, even when
			// the words match.
			if (!((pieces == null && value == null) || (pieces != null && pieces.Equals(value))))
			{
				OnPropertyChanging(nameof(Pieces));
				pieces = value;
				OnPiecesChanged(value);
				OnPropertyChanged(nameof(Pieces));
			}
		}
	}

	public bool Hint
	{
		get => hint;
		private set
		{
			if (!EqualityComparer<bool>.Default.Equals(hint, value))
			{
				OnPropertyChanging(nameof(Hint));
				hint = value;
				OnPropertyChanged(nameof(Hint));
			}
		}
	}

	public bool WordsShown => !Hidden;

	public string Caption => Texts.Live_Caption;

	public string HintText => Texts.Live_Hint;

	public string ToggleText => Hidden ? Texts.Live_Show : Texts.Live_Hide;

	/// <summary>the words the user can see, for the screen reader</summary>
	public string Words => string.Join(' ', Pieces.Select(p => p.Text));

	[RelayCommand]
	private void Toggle() => Hidden = !Hidden;

	/// <summary>
	/// A piece the service heard at <paramref name="seconds"/> into the recording.
	/// Empty text is a pause and gives no sign by itself; an outage counts
	/// for neither word nor pause.
	/// </summary>
	public void Add(string text, bool unsure, bool skipped, double seconds)
	{
		if (!skipped && text.Length > 0)
		{
			var held = new List<LivePiece>();
			// Only the last five are copied before the new piece, so at most six are held, and a
			// dropped piece cannot come back.
			held.AddRange(Pieces.TakeLast(Kept - 1));
			held.Add(new LivePiece(text, unsure));
			Pieces = held.AsReadOnly();
			lastWordsAt = seconds;
			// The queue holds only the three most recent real pieces, so All looks at exactly
			// those.
			if (lastUnsure.Count == 3)
			{
				lastUnsure.Dequeue();
			}
			lastUnsure.Enqueue(unsure);
		}
		// This runs for pauses and outages too, so the quiet hint can appear while nothing is
		// added. Neither of those moves lastWordsAt or touches the unsure queue.
		Tick(seconds);
	}

	/// <summary>look whether either of the two hints ought to be shown</summary>
	public void Tick(double seconds)
	{
		// For example, with words last heard at 12 s, the hint shows from 42 s on.
		Hint = (seconds >= QuietSeconds && seconds - lastWordsAt >= QuietSeconds)
			|| (lastUnsure.Count == 3 && lastUnsure.All(u => u));
	}

	partial void OnHiddenChanged(bool value)
	{
		remember?.Invoke(value);
	}

	private void OnPiecesChanged(IReadOnlyList<LivePiece> value)
	{
		OnPropertyChanged(nameof(Words));
	}
}

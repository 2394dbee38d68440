/*
 * Turns changes on the Meetings screen into spoken announcements by listening to both the meetings
 * model and the app state. The constructor takes a snapshot of each meeting's status and of the
 * notices, and each handler compares new values against that snapshot, so only real differences
 * are spoken. While a meeting is transcribing, its progress is spoken in quarter steps. Dispose
 * unsubscribes both handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Meetings;

/// <summary>
/// Says out loud what the Meetings screen shows: what actually changed, and
/// how the transcript is going in quarters while it is.
/// </summary>
public sealed class MeetingAnnouncer : IDisposable
{
	private readonly MeetingsModel model;

	private readonly AppState state;

	private readonly IAnnouncer announcer;

	/// <summary>
	/// The previous status per meeting id. It is replaced after every Meetings change, even when
	/// nothing is spoken.
	/// </summary>
	private Dictionary<string, MeetingStatus> statuses;

	private IReadOnlyDictionary<string, string> notices;

	/// <summary>
	/// The highest quarter already spoken, or the first quarter seen, for each meeting id.
	/// </summary>
	private readonly Dictionary<string, int> quarters = new();

	// Meetings seen to begin transcribing, whose quarters are said from the start.
	private readonly HashSet<string> begun = new();

	public MeetingAnnouncer(MeetingsModel model, IAnnouncer announcer)
	{
		this.model = model;
		state = model.State;
		this.announcer = announcer;
		// The snapshots are taken before subscribing, so the first events compare against the
		// state as it stood at construction.
		statuses = Statuses();
		notices = model.Notices;
		model.PropertyChanged += OnModel;
		state.PropertyChanged += OnState;
	}

	public void Dispose()
	{
		model.PropertyChanged -= OnModel;
		state.PropertyChanged -= OnState;
	}

	private Dictionary<string, MeetingStatus> Statuses() =>
		state.Meetings.ToDictionary(m => m.Id, m => m.Status);

	private void OnModel(object sender, PropertyChangedEventArgs e)
	{
		switch (e.PropertyName)
		{
			case nameof(MeetingsModel.RecordingMeeting):
				if (model.RecordingMeeting != null)
				{
					announcer.Announce(Texts.MeetingStatus_Recording, false);
				}
				break;
			case nameof(MeetingsModel.Notices):
				foreach (var (id, notice) in model.Notices)
				{
					// A notice is spoken when its id is new or its text differs. A notice that
					// disappears says nothing.
					if (notices.GetValueOrDefault(id) != notice)
					{
						announcer.Announce(notice, true);
					}
				}
				notices = model.Notices;
				break;
			case nameof(MeetingsModel.Silent):
				if (model.Silent)
				{
					announcer.Announce(PlatformTexts.RecorderSilent(null), true);
				}
				break;
			case nameof(MeetingsModel.Denied):
				if (model.Denied)
				{
					announcer.Announce(PlatformTexts.RecorderDenied(null), true);
				}
				break;
		}
	}

	private void OnState(object sender, PropertyChangedEventArgs e)
	{
		switch (e.PropertyName)
		{
			case nameof(AppState.Meetings):
				var current = Statuses();
				// While unsynced, the snapshot is still refreshed but nothing is spoken. Meetings
				// missing from the old snapshot are also never spoken.
				if (state.Synced)
				{
					foreach (var meeting in state.Meetings)
					{
						if (statuses.TryGetValue(meeting.Id, out var was) && was != meeting.Status)
						{
							Said(meeting);
						}
					}
				}
				statuses = current;
				// ToList copies the keys first, because removing from a dictionary while
				// enumerating it throws.
				foreach (var id in quarters.Keys.Where(id => !current.ContainsKey(id)).ToList())
				{
					quarters.Remove(id);
				}
				begun.RemoveWhere(id => current.GetValueOrDefault(id) != MeetingStatus.Transcribing);
				break;
			case nameof(AppState.MeetingProgress):
				foreach (var (id, progress) in state.MeetingProgress)
				{
					if (statuses.GetValueOrDefault(id) != MeetingStatus.Transcribing)
					{
						continue;
					}
					// For example, progress 0.6 gives (int)2.4 = 2, which is spoken as
					// Percent(0.5). Values outside 0..1 are clamped first.
					var quarter = (int)(Math.Clamp(progress, 0, 1) * 4);
					if (begun.Contains(id) || quarters.ContainsKey(id))
					{
						// Quarters 0 and 4 are never spoken, and a quarter is spoken only when it
						// rises above the one stored.
						if (quarter is >= 1 and <= 3
							&& quarter > quarters.GetValueOrDefault(id))
						{
							quarters[id] = quarter;
							announcer.Announce(MeetingTexts.Percent(quarter / 4.0), false);
						}
					}
					else
					{
						// The first one heard is where it stands now, and
						// nothing is said until it moves past it.
						quarters[id] = quarter;
					}
				}
				break;
		}
	}

	private void Said(Meeting m)
	{
		switch (m.Status)
		{
			case MeetingStatus.Transcribing:
				// The quarters are counted from this moment.
				quarters.Remove(m.Id);
				begun.Add(m.Id);
				announcer.Announce(Texts.Working_Transcribing, false);
				break;
			case MeetingStatus.Extracting:
				announcer.Announce(Texts.Working_Extracting, false);
				break;
			case MeetingStatus.Failed:
				announcer.Announce(MeetingTexts.Status(m), true);
				break;
			case MeetingStatus.Recorded:
			case MeetingStatus.Review:
			case MeetingStatus.Done:
				announcer.Announce(MeetingTexts.Status(m), false);
				break;
		}
	}
}

using System.Threading.Tasks;
using Bramenex.Client.Audio;

namespace Bramenex.Client.Meetings;

public sealed partial class MeetingsModel
{
    /// <summary>Runs the meeting's processing on the kept audio, or again from the top when <paramref name="again"/> is set.</summary>
    public Task ProcessAsync(string id, bool again = false) => Act(id, api => api.ProcessMeetingAsync(id, again));

    /// <summary>Downloads the speech programs. Hands back the failure line, for the caller to put where its reader is
    /// looking; the download's progress lands through the core's own event.</summary>
    public Task<string> DownloadSpeechAsync() => Attempt(api => api.DownloadSpeechModelsAsync());

    /// <summary>Takes the speech programs away — the files only, every meeting kept. Failures hand back their line for
    /// the caller to place, the same shape as <see cref="DownloadSpeechAsync"/>.</summary>
    public Task<string> DeleteSpeechAsync() => Attempt(api => api.DeleteSpeechModelsAsync());

    /// <summary>Takes the meeting's audio out — the meeting, its transcript and analysis are kept.</summary>
    public Task DeleteAudioAsync(string id) => Act(id, api => api.DeleteAudioAsync(id));

    /// <summary>Confirms by the list disappearing — the state removes it, and the open detail is navigated away.</summary>
    public async Task<bool> DeleteAsync(string id)
    {
        // A meeting being recorded is stopped first; the take is kept until the delete is known to have gone through.
        RecordedTake take = RecordingMeeting == id ? EndTake() : null;
        // Attempt is used so the failure goes to the alert rather than onto the meeting's own
        // notice.
        var failure = await Attempt(api => api.DeleteMeetingAsync(id));
        if (failure is not null)
        {
            Alert = failure;
            // Refused means still a meeting on disk, so the take goes back as its audio.
            if (take is not null)
            {
                // The result is not checked. A refused attach sets its own notice through Call.
                await Attach(id, take);
            }
            return false;
        }
        // The meeting is gone, so its line is removed too.
        SetNotice(id, null);
        // The open detail leaves for the list here, without waiting for the list update to remove
        // the row.
        if (OpenMeeting == id)
        {
            nav.Navigate(new Navigation.Route.Meetings());
        }
        return true;
    }
}

using CommunityToolkit.Mvvm.ComponentModel;
using Bramenex.Client.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Meetings {
    /// <summary>One transcript segment in the review: the optional speaker label, the clock and
    /// flags as the header and, for an unsure segment, the warning hint. Text follows the
    /// Heard/Original choice through Show(bool).</summary>
    public sealed partial class SegmentViewModel : ObservableObject {
        /// <summary>
        /// Kept so Show can recompute Text when the review toggles between Heard and Original.
        /// </summary>
        private readonly Segment segment;

        public SegmentViewModel(Segment s, SpeakerLabelViewModel? speaker, bool heard) {
            segment = s;
            (N, Unsure, Speaker) = (s.N, s.Unsure, speaker);
            Text = MeetingRules.TextShown(s, heard);
            // The header starts with a separator only when a speaker label is shown before it;
            // without a speaker it starts with the clock.
            Header = (speaker == null ? "" : " · ")
                + MeetingTexts.Clock(s.Start)
                + (s.Unsure ? " · " + Texts.Review_Unsure : "")
                + (s.Original != "" ? " · " + Texts.Review_Changed : "");
            Hint = s.Unsure ? Texts.Review_UnsureHint : null;
        }

        public void Show(bool heard) => Text = MeetingRules.TextShown(segment, heard);
        public int N { get; }
        /// <summary>The label of this segment's speaker, null when there is none.</summary>
        public SpeakerLabelViewModel? Speaker { get; }
        public bool HasSpeaker => Speaker != null;
        public string Header { get; }
        public bool Unsure { get; }
        /// <summary>The warning beside an unsure segment, null when there is none.</summary>
        public string? Hint { get; }
        [ObservableProperty] public partial string Text { get; private set; }
        [ObservableProperty] private bool isMarked;
    }
}

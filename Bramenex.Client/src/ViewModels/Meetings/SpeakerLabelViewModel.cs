using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Meetings {
    /// <summary>One speaker's label in the review, with the texts of its rename and merge menu.</summary>
    public sealed class SpeakerLabelViewModel {
        public SpeakerLabelViewModel(MeetingColumnsViewModel columns, string id, string name, bool editable)
            => (this.columns, Id, Name, Editable) = (columns, id, name, editable);

        private MeetingColumnsViewModel columns;

        public string Id { get; }
        public string Name { get; }
        public bool Editable { get; }
        /// <summary>The columns owning this label, for rename, merge and the shared state.</summary>
        public MeetingColumnsViewModel Columns => columns;
        public string RenameText => Texts.Review_Rename;
        public string MergeHeader => Texts.Review_SameAs;
        public string JoinAllText => Texts.Review_JoinAllMenu;
        public string MenuHint => Texts.Review_SpeakerMenu;
        /// <summary>
        /// Computed anew from the columns on each read, not cached. CanMerge reads it again, so
        /// each read calls MergeTargetsOf.
        /// </summary>
        public IReadOnlyList<MergeTarget> MergeTargets => columns.MergeTargetsOf(Id);
        /// <summary>
        /// False when MergeTargetsOf returns an empty list.
        /// </summary>
        public bool CanMerge => MergeTargets.Count > 0;
    }

    /// <summary>A speaker you can merge this one into, with the command that does it.</summary>
    public sealed record MergeTarget(string Label, IAsyncRelayCommand Command);

    /// <summary>One choice: a label, whether it is the current one, and its command.</summary>
    public sealed record FieldChoice(string Label, bool Current, IAsyncRelayCommand Command);
}

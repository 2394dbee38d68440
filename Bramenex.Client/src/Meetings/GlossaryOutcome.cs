namespace Bramenex.Client.Meetings;

/// <summary>What came of asking whether a batch of terms was worth adding.
/// <see cref="OfferReevaluate"/>: new terms — relabel the finished recording.
/// <see cref="Saved"/>: a personal term added.
/// <see cref="TeamGlossary"/>: the terms belong in the team glossary.</summary>
public enum GlossaryOutcome { OfferReevaluate, Saved, TeamGlossary }

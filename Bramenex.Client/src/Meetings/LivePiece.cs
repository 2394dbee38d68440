/*
 * Pairs a text fragment with a flag marking whether it is unsure.
 */
namespace Bramenex.Client.Meetings;

public sealed record LivePiece(string Text, bool Unsure);

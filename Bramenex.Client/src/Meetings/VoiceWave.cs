namespace Bramenex.Client.Meetings;

// The take's line over time: each bar's height eases from one column of the trace to
// the next, so the line moves smoothly instead of stepping at every new column, and is
// shaped by an envelope across the distance and a fixed per-bar grain.
public static class VoiceWave
{
    /// <summary>
    /// The wave spans distances 0 to 30. Height also reads age d + 1, at most 31, which is still
    /// inside LevelTrace.Capacity.
    /// </summary>
    public const int Reach = 30;

    // Levels at or below Floor read as silence, levels at or above Full as full height.
    public const float Floor = 0.15f;
    public const float Full = 0.85f;

    /// <summary>
    /// Eleven factors, so the grain pattern repeats every 11 bars along the 31 bars of the wave.
    /// </summary>
    private static readonly double[] Uneven = [1.0, 0.8, 0.94, 0.72, 0.9, 0.78, 0.98, 0.84, 0.7, 0.92, 0.76];

    // Loudness as the speaker lives it, not as the channel carries it: the speech range
    // between Floor and Full stretched to the full height, with a slight curve.
    public static double Loudness(double level) => Math.Pow(Math.Clamp((level - Floor) / (Full - Floor), 0, 1), 1.2);

    // The wave's tail — full height at the trace's newest end, falling along a quarter
    // cosine to 18 % at Reach: 0.18 + 0.82·cos(π/2·k/30).
    public static double Envelope(int distance) => 0.18 + 0.82 * Math.Cos(Math.PI / 2 * distance / Reach);

    // The per-bar deviation — fixed per distance (never a function of phase), so
    // neighbouring bars stay distinct along the whole wave.
    static double Grain(int distance) => Uneven[distance % Uneven.Length];

    // The line's height at `distance` and at fraction `phase` of the way into the
    // current step: eased from the older column's loudness to this one's, then shaped
    // by the envelope and the grain.
    public static double Height(LevelTrace trace, int distance, double phase)
    {
        // The clamp keeps d + 1 within the trace's capacity, and the envelope between 0.18 and 1.
        var d = Math.Clamp(distance, 0, Reach);
        var p = Math.Clamp(phase, 0, 1);
        // Ends stay fixed and 0.5 stays 0.5, but 0.25 becomes 0.15625, so each bar eases in and
        // out.
        p = p * p * (3 - 2 * p); // smoothstepped — each bar eases between values

        // At phase 0 a bar shows age d + 1, at phase 1 age d. After a push, age d + 1 is the old
        // age d, so the line does not jump.
        var wave = Loudness(trace.At(d + 1)) + (Loudness(trace.At(d)) - Loudness(trace.At(d + 1))) * p;

        // Example: full loudness at distance 15 gives 1 · (0.18 + 0.82 · cos π/4 ≈ 0.76) · 0.98 ≈
        // 0.74.
        return wave * Envelope(d) * Grain(d);
    }
}

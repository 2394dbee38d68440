namespace Bramenex.Client.Meetings;

// The waveform's memory: the last 32 peak columns, newest first — age 0 is the take's
// newest column. Immutable: a push gives a new trace, so a view can compare traces
// instead of watching a shared buffer change.
public sealed class LevelTrace
{
    /// <summary>
    /// VoiceWave reads up to age Reach + 1, which must stay below this.
    /// </summary>
    public const int Capacity = 32;

    readonly float[] levels;

    /// <summary>
    /// Only Push and Empty build traces, and the array never leaves the class, so a trace never
    /// changes after it is made.
    /// </summary>
    private LevelTrace(float[] levels) => this.levels = levels;

    // The empty trace: At reads 0 at every age.
    public static LevelTrace Empty { get; } = new([]);

    // One peak column in as the newest; beyond Capacity the oldest falls off.
    public LevelTrace Push(float level)
    {
        // The trace grows by one until it reaches Capacity. From then on a push keeps 32 columns
        // and drops the oldest.
        var next = new float[Math.Min(levels.Length + 1, Capacity)];
        // NaN becomes 0; every other level is clamped to 0..1.
        next[0] = float.IsNaN(level) ? 0 : Math.Clamp(level, 0, 1);
        // Copies one element fewer than the new length: all of a short trace, or all but the
        // oldest of a full one.
        Array.Copy(levels, 0, next, 1, next.Length - 1);
        return new(next);
    }

    // Index 0 is the newest column; out of range reads 0.
    public float At(int age) => age is >= 0 and < Capacity && age < levels.Length ? levels[age] : 0;
}

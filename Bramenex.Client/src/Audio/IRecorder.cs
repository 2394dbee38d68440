namespace Bramenex.Client.Audio;

/// <summary>Why a take did not start.</summary>
public enum RecorderTrouble { Denied, NoInput, Failed }

/// <summary>The local audio device a capture comes from — this PC's.</summary>
public interface IRecorder
{
    /// <summary>Null once recording has begun; otherwise why it did not.</summary>
    Task<RecorderTrouble?> StartAsync(string folder, string? deviceId);
    string? TakePath { get; }
    /// <summary>The finished take.</summary>
    RecordedTake Stop();
    /// <summary>
    /// Progress comes during a take. Level comes during a preview, which writes no file.
    /// </summary>
    event Action<float, double> Progress;
    event Action Interrupted;

    /// <summary>Hear the microphone without recording it: reports levels, writes no file.</summary>
    void Preview(string deviceId);
    /// <summary>
    /// Ends what Preview started and stops its Level events.
    /// </summary>
    void EndPreview();
    event Action<float> Level;
}

namespace Bramenex.Client.Audio;

/// <summary>One take, heard back.</summary>
public interface IAudioPlayer : IDisposable
{
    bool IsPlaying { get; }
    double Position { get; }

    /// <summary>False if the take would not open.</summary>
    bool Open(string path);
    /// <summary>
    /// Play and Pause act on the take that the last successful Open loaded.
    /// </summary>
    void Play();
    void Pause();
    void Close();
}

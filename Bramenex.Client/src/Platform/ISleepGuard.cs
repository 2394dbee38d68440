namespace Bramenex.Client.Platform;

/// <summary>Keeps the machine awake while it matters, such as while a meeting is recording,
/// so the OS sleeping mid-take does not lose the recording's tail.</summary>
public interface ISleepGuard
{
    /// <summary>Called on every change, not only on the transition.</summary>
    void KeepAwake(bool awake);
}

namespace Bramenex.Client.Updates;

/// What a startup application may attempt, and what it cost when it failed (the
/// 2026-12-06 findings from an airgapped client: a destroyed update on every start).
public static class StartupUpdate
{
    /// The marker a client keeps between installation directories. A directory of its own,
    /// next to the updates: both sit outside the versions that may be replaced.
    public static string MarkerIn(string dataDir)
        => Path.Combine(dataDir, "app", "update-attempt");

    /// Whether a startup application may proceed for this version. True records the version:
    /// two launches then answer the same question, and a 16-second helper runs (and fails)
    /// exactly once on a machine without reach instead of once before every start. Re-arms
    /// on the next published version, and when an attempt succeeds (ApplyPending removes the
    /// whole app directory).
    public static bool ShouldApply(string marker, string pendingVersion)
    {
        if (string.IsNullOrEmpty(pendingVersion))
            return false;
        try
        {
            // The content is trimmed, so a trailing newline in the marker still matches the
            // version.
            if (File.Exists(marker) && File.ReadAllText(marker).Trim() == pendingVersion)
                return false;
            // The app directory may be gone after a successful apply removed it.
            Directory.CreateDirectory(Path.GetDirectoryName(marker)!);
            // Written before the attempt, so an attempt that crashes still counts as made for this
            // version.
            File.WriteAllText(marker, pendingVersion);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false; // Cannot look, so do not act: an update skipped beats one rebuilt on every launch.
        }
    }
}

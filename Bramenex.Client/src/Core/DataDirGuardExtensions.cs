using Bramenex.Client.Api;

namespace Bramenex.Client.Core;

/// <summary>Startup's use of the data-directory guard.</summary>
public static class DataDirGuardExtensions
{
    /// <summary>
    /// Runs the guard the way startup wants it: an I/O or access failure reads as nothing to do, the directory keeps
    /// its contents, and the core makes the call.
    /// </summary>
    /// <param name="guard">The guard.</param>
    /// <param name="dataDir">The data directory it is applied to.</param>
    public static void PrepareAtStart(this IDataDirGuard guard, string dataDir)
    {
        try
        {
            guard.Prepare(dataDir);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }
}

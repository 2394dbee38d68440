using Bramenex.Client.Updates;
using Microsoft.Extensions.Logging;
using Velopack;
using ClientLog = Bramenex.Client.Logging;

namespace Bramenex.Platform.Updates;

/// <summary>
/// Start-up plumbing for <see cref="VelopackUpdateBackend"/>. <see cref="Backend"/> degrades to
/// "no backend" rather than letting a failed updater set-up take the shell down. Service wiring
/// stays with the caller.
/// </summary>
public static class UpdateStartup
{
    /// <summary>
    /// The Velopack app, with auto-apply on start-up off.
    /// </summary>
    public static VelopackApp App() => VelopackApp.Build().SetAutoApplyOnStartup(false);

    /// <summary>
    /// The backend, or <c>null</c> when it cannot be created; the failure is logged as a warning.
    /// </summary>
    public static VelopackUpdateBackend? Backend(UpdateFeed feed, ILogger log)
    {
        // Any exception while creating the HTTP client or the update manager is caught here, so
        // start-up carries on without updates.
        try
        {
            return new VelopackUpdateBackend(feed, UpdateFeedClient.CreateHttpClient());
        }
        catch (Exception ex)
        {
            log.LogWarning("updates unavailable: {Error}", ClientLog.ExceptionText.ForLog(ex));
            // Null tells the caller to run without an update backend.
            return null;
        }
    }
}

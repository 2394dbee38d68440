using System.Diagnostics;
using System.Runtime.Versioning;
using Bramenex.Client.Core;
using Microsoft.Extensions.Logging;

namespace Bramenex.Platform.Windows;

/// <summary>The core process, assigned to the app's job object as soon as it starts.</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsCoreProcessHost : ProcessCoreHost
{
    private readonly JobObject job;

    public WindowsCoreProcessHost(JobObject job, ILogger? log = null) : base(log) => this.job = job;

    /// <summary>
    /// Assigned as soon as the base host reports the process started, so the core runs under the
    /// app's job object.
    /// </summary>
    protected override void OnStarted(Process process) => job.Assign(process);
}

using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;

namespace Bramenex.Platform.Windows;

/// <summary>A job object that kills every process in it when its last handle closes: when the
/// app is disposed of, or dies, the core goes with it.</summary>
[SupportedOSPlatform("windows")]
public sealed class JobObject : IDisposable
{
    private readonly SafeFileHandle handle;

    public JobObject()
    {
        // Unnamed, so no other process can open it; this handle is the only one.
        handle = Native.CreateJobObject(0, null);
        if (handle.IsInvalid) throw new Win32Exception(Marshal.GetLastWin32Error());

        var info = new Native.JOBOBJECT_EXTENDED_LIMIT_INFORMATION();
        info.BasicLimitInformation.LimitFlags = Native.JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE;
        if (!Native.SetInformationJobObject(handle, Native.JobObjectExtendedLimitInformation, ref info,
                (uint)Marshal.SizeOf<Native.JOBOBJECT_EXTENDED_LIMIT_INFORMATION>()))
        {
            var error = Marshal.GetLastWin32Error();
            handle.Dispose();
            throw new Win32Exception(error);
        }
    }

    /// <summary>Throws when the process can't join; the caller then ends it rather than let it
    /// outlive the app.</summary>
    public void Assign(Process process)
    {
        if (!Native.AssignProcessToJobObject(handle, process.Handle))
            throw new Win32Exception(Marshal.GetLastWin32Error());
    }

    /// <summary>Closing the handle ends every process still in the job.</summary>
    public void Dispose() => handle.Dispose();
}

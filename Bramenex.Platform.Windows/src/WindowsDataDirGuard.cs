using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using Bramenex.Client.Core;
using Microsoft.Extensions.Logging;

namespace Bramenex.Platform.Windows;

/// <summary>Keeps the data folder private to the user, SYSTEM and Administrators, and out of
/// the search index.</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsDataDirGuard : IDataDirGuard
{
    private readonly ILogger log;

    public WindowsDataDirGuard(ILogger? log = null) => this.log = log ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

    /// <summary>Creates the folder, rewrites its access list only when <see cref="DataDirAcl.NeedsReset"/>
    /// says the allowed SIDs are wrong, and marks it not to be content-indexed.</summary>
    public void Prepare(string dataDir)
    {
        var dir = Directory.CreateDirectory(dataDir);
        // The access rules are keyed by SID; with no user SID no private list can be built.
        var user = WindowsIdentity.GetCurrent().User ?? throw new InvalidOperationException("no user SID");

        var acl = dir.GetAccessControl(AccessControlSections.Access);
        // Explicit and inherited rules, as SID strings; only Allow rules count.
        var allowedSids = acl.GetAccessRules(true, true, typeof(SecurityIdentifier)).OfType<FileSystemAccessRule>()
            .Where(r => r.AccessControlType == AccessControlType.Allow).Select(r => r.IdentityReference.Value);
        if (DataDirAcl.NeedsReset(allowedSids, user.Value))
        {
            // The whole list is replaced, and only when needed, so a folder that is already
            // correct isn't rewritten on every start.
            dir.SetAccessControl(PrivateAcl(user));
            log.LogInformation("data folder: access reset to the person, SYSTEM and Administrators");
        }

        // Written only when the flag is missing.
        if (!dir.Attributes.HasFlag(FileAttributes.NotContentIndexed))
            dir.Attributes |= FileAttributes.NotContentIndexed;
    }

    /// <summary>A protected DACL (nothing inherited from the parent) giving full control,
    /// inherited by files and subfolders, to each SID <see cref="DataDirAcl.Allowed"/> returns.</summary>
    internal static DirectorySecurity PrivateAcl(SecurityIdentifier user)
    {
        var acl = new DirectorySecurity();
        // Protected, and the parent's entries are dropped rather than copied in.
        acl.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);

        foreach (var sid in DataDirAcl.Allowed(user.Value))
            acl.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid), FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));

        return acl;
    }
}

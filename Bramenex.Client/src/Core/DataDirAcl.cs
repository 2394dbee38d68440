namespace Bramenex.Client.Core;

/// <summary>
/// The accounts a private data directory grants access to, by SID: the user, LocalSystem, and Administrators.
/// </summary>
public static class DataDirAcl
{
    /// <summary>The SID of LocalSystem.</summary>
    public const string LocalSystem = "S-1-5-18";

    /// <summary>The SID of the built-in Administrators group.</summary>
    public const string Administrators = "S-1-5-32-544";

    /// <summary>The allowed SIDs: the user, LocalSystem, and Administrators.</summary>
    /// <param name="userSid">The user the directory belongs to.</param>
    public static IReadOnlyList<string> Allowed(string userSid) => [userSid, LocalSystem, Administrators];

    /// <summary>Whether an entry gives access to an account outside the allowed set.</summary>
    /// <param name="allowedSids">The SIDs the entries address.</param>
    /// <param name="userSid">The directory's user, exempt alongside the allowed set.</param>
    public static bool NeedsReset(IEnumerable<string> allowedSids, string userSid)
    {
        IReadOnlyList<string> ok = Allowed(userSid);
        // Case is ignored, so "s-1-5-18" counts as LocalSystem. An empty sequence never needs a
        // reset.
        return allowedSids.Any(s => !ok.Contains(s, StringComparer.OrdinalIgnoreCase));
    }
}

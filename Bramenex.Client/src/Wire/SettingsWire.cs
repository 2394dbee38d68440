namespace Bramenex.Client.Wire;

/// <summary>Presentation helpers for wire types.</summary>
public static class SettingsWire
{
    /// <summary>Lost sign-in, from the wire.</summary>
    public static bool SignedOut(this Connector c) =>
        (c.SignIn is "needed" or "done") && c.Error?.Code == "signed_out";

    /// <summary>A directory service's host for display — the URL's host, falling back
    /// to the raw text when it doesn't parse as a URL.</summary>
    public static string Host(this DirectoryService s) =>
        Uri.TryCreate(s.Url, UriKind.Absolute, out var uri) && uri.Host.Length > 0 ? uri.Host : s.Url;
}

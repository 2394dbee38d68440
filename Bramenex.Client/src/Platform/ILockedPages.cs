namespace Bramenex.Client.Platform;

/// <summary>Creates locked pages inside a host window.</summary>
public interface ILockedPages
{
    /// <summary>
    /// parent is the host window's handle, and the page is laid inside it.
    /// </summary>
    ILockedPage Create(nint parent);
}

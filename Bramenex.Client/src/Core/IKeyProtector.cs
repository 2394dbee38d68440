namespace Bramenex.Client.Core;

/// <summary>Binds the encrypted-at-rest key.
/// Windows: the DP API. Linux: 0600 key file.</summary>
public interface IKeyProtector
{
    byte[] Protect(byte[] key);
    /// <summary>
    /// Unprotect reverses Protect, so Unprotect(Protect(k)) gives back the bytes of k.
    /// </summary>
    byte[] Unprotect(byte[] blob);
}

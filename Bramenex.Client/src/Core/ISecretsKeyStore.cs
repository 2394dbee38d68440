namespace Bramenex.Client.Core;

/// <summary>The client's copy of the encryption key, read while a connector is being
/// saved so the secret can be written where the daemon will find it.
/// <c>null</c> when there is no key on this machine: the caller tells the person that a
/// secret cannot be saved from here, rather than failing silently.</summary>
public interface ISecretsKeyStore
{
    /// <summary>
    /// Gives the key as a string, unlike the byte arrays IKeyProtector works on.
    /// </summary>
    string? LoadKey();
}

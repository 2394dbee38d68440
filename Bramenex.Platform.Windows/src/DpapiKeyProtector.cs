using System.Runtime.Versioning;
using System.Security.Cryptography;
using Bramenex.Client.Core;

namespace Bramenex.Platform.Windows;

/// <summary>The secrets key bound to this Windows user with DPAPI: the blob on disk opens only
/// for the same user on the same machine.</summary>
[SupportedOSPlatform("windows")]
public sealed class DpapiKeyProtector : IKeyProtector
{
    public byte[] Protect(byte[] key) => ProtectedData.Protect(key, null, DataProtectionScope.CurrentUser);

    /// <summary>Throws <see cref="CryptographicException"/> for a blob of another user or machine.</summary>
    public byte[] Unprotect(byte[] blob) => ProtectedData.Unprotect(blob, null, DataProtectionScope.CurrentUser);
}

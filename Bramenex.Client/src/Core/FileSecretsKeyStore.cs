using System.Security.Cryptography;
using Bramenex.Client.Api;

namespace Bramenex.Client.Core;

/// <summary>
/// The tray's <see cref="ISecretsKeyStore"/>: a persistent random key protected with an <see cref="IKeyProtector"/> and
/// stored in a file, read back on every later start.
/// </summary>
public sealed class FileSecretsKeyStore : ISecretsKeyStore
{
    private const int KeyBytes = 32;
    private static readonly TimeSpan LockWait = TimeSpan.FromSeconds(10);

    private string path;
    private IKeyProtector protector;

    public FileSecretsKeyStore(string path, IKeyProtector protector)
    {
        this.path = path;
        this.protector = protector;
    }

    /// <summary>Where the key file lives under a data directory.</summary>
    public static string PathIn(string dataDir) => System.IO.Path.Combine(dataDir, "app", "secrets-key.bin");

    /// <summary>The file this store reads and writes.</summary>
    public string Path => this.path;

    /// <inheritdoc />
    public string LoadKey()
    {
        // A key file that already exists is read without taking the lock.
        if (File.Exists(this.path))
        {
            return this.Read();
        }
        // The directory first, so the lock file beside the key can be created.
        Guard(() => Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this.path)!), "the key file could not be written");
        using FileStream fence = this.Lock();
        // Checked again under the lock, because another process may have written the key while
        // this one waited.
        if (File.Exists(this.path))
        {
            return this.Read();
        }
        byte[] key = RandomNumberGenerator.GetBytes(KeyBytes);
        try
        {
            byte[] blob = Guard(() => this.protector.Protect(key), "the key could not be protected");
            // A unique temp name means two writers never share a file, and CreateNew refuses to
            // open one that already exists.
            string tmp = $"{this.path}.{Guid.NewGuid():N}.tmp";
            try
            {
                Guard(
                    () =>
                    {
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this.path)!);
                        using var file = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                        file.Write(blob);
                        // The blob is flushed to disk before the rename, so the key file does not
                        // appear holding a partial blob.
                        file.Flush(flushToDisk: true);
                        return 0;
                    },
                    "the key file could not be written");
                try
                {
                    // Move without overwrite throws IOException when the key file exists, which
                    // the first catch turns into reading the winner's key.
                    File.Move(tmp, this.path);
                }
                catch (IOException) when (File.Exists(this.path))
                {
                    // Another writer's key got there first; that one is kept.
                    return this.Read();
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    throw new CoreException("key_store", "the key file could not be written", null, e);
                }
            }
            finally
            {
                try
                {
                    // After a successful move the temp file is gone, and File.Delete on a missing
                    // path does nothing.
                    File.Delete(tmp);
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                }
            }
            // The 32 bytes encode to 44 base64 characters. The string is built before the finally
            // zeroes the bytes.
            return Convert.ToBase64String(key);
        }
        finally
        {
            // The raw key bytes are wiped on every path, including throws.
            CryptographicOperations.ZeroMemory(key);
        }
    }

    /// <summary>The lock file beside the key, opened exclusively and retried every 20 ms until <see cref="LockWait"/> runs out.</summary>
    private FileStream Lock()
    {
        DateTime deadline = DateTime.UtcNow + LockWait;
        while (true)
        {
            try
            {
                // FileShare.None makes the lock file exclusive across processes while the stream
                // is open.
                return new FileStream(this.path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                throw new CoreException("key_store", "the key file could not be written", null, e);
            }
        }
    }

    private string Read()
    {
        byte[] blob = Guard(() => File.ReadAllBytes(this.path), "the key file could not be read");
        byte[] key = Guard(() => this.protector.Unprotect(blob), "the key file could not be unprotected");
        try
        {
            // The unprotected bytes must be exactly a 32-byte key. Any other length is rejected.
            if (key.Length != KeyBytes)
            {
                throw new CoreException("key_store", "the key file holds no key");
            }
            return Convert.ToBase64String(key);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }
    }

    /// <summary>Every protector and filesystem failure behind the one typed error the lifecycle answers with.</summary>
    private static T Guard<T>(Func<T> f, string what)
    {
        try
        {
            return f();
        }
        catch (Exception e) when (e is not CoreException and not OutOfMemoryException)
        {
            throw new CoreException("key_store", what, null, e);
        }
    }
}

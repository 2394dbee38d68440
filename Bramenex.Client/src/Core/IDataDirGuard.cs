namespace Bramenex.Client.Core;

/// <summary>Readies the data folder before the daemon uses it.</summary>
public interface IDataDirGuard
{
    /// <summary>
    /// Call this before the daemon starts, since the daemon uses the folder.
    /// </summary>
    void Prepare(string dataDir);
}

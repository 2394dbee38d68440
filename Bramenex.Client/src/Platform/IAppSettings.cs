namespace Bramenex.Client.Platform;

/// <summary>Everything the client keeps between runs: the last selection and
/// choices that persist. Per product, on that machine.</summary>
public interface IAppSettings
{
    string? Get(string key);
    /// <summary>
    /// Only strings are stored, so other types are turned into text before Set.
    /// </summary>
    void Set(string key, string? value);
}

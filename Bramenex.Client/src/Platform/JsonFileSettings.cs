using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace Bramenex.Client.Platform;

/// <summary>
/// Settings kept as one JSON object on disk.
///
/// Rewrite the whole file on a change, and a key not there reads as
/// <see cref="string.Empty"/>.
///
/// A file it cannot write changes nothing: the setting still works for the
/// session.
/// </summary>
public sealed class JsonFileSettings(string path) : IAppSettings
{
    readonly Lock sync = new();

    /// <summary>
    /// Read once, when the object is built; changes made to the file afterwards by anything else
    /// are never seen.
    /// </summary>
    Dictionary<string, string> values = Read(path);

    public string Get(string key)
    {
        using var _ = sync.EnterScope();
        return values.GetValueOrDefault(key) ?? "";
    }

    public void Set(string key, string value)
    {
        using var _ = sync.EnterScope();
        // An unchanged value skips the rewrite, and a null value for a missing key also counts as
        // unchanged.
        if (values.GetValueOrDefault(key) == value) return;

        // Everything already in the dictionary in a new one, with this change.
        // Get never hands out the dictionary itself, so nobody is holding it.
        values = new Dictionary<string, string>(values) { [key] = value };
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);

            // To a temporary file first, then across the old one: the move is
            // one step, so the settings are never half a JSON document.
            var scratch = path + ".tmp";
            File.WriteAllText(scratch,
                JsonSerializer.Serialize(values, SettingsJson.Default.DictionaryStringString));
            // Overwrite must be on, because once a save has succeeded the target exists.
            File.Move(scratch, path, true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    static Dictionary<string, string> Read(string path)
    {
        try
        {
            // A file holding the JSON literal null also gives empty settings.
            return JsonSerializer.Deserialize(
                File.ReadAllText(path), SettingsJson.Default.DictionaryStringString)
                ?? [];
        }
        catch (Exception e)
            when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            // A missing, locked or malformed file starts the settings empty instead of failing
            // construction.
            return [];
        }
    }
}

/// <summary>
/// Settings held in memory only, for the length of the session.
/// </summary>
public sealed class MemorySettings : IAppSettings
{
    readonly Dictionary<string, string> values = [];

    public string Get(string key) => values.GetValueOrDefault(key) ?? "";
    public void Set(string key, string value) => values[key] = value;
}

[JsonSerializable(typeof(Dictionary<string, string>))]
internal sealed partial class SettingsJson : JsonSerializerContext { }

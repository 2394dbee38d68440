/*
 * Holds the handshake's port and version, and converts enums to and from snake_case JSON strings
 * through two lookup tables built once per enum type.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Bramenex.Client.Wire;

public sealed record Handshake
{
    private readonly string _version = "";

    public int Port { get; init; }

    public string Version
    {
        get => _version;
        // Assigning null stores an empty string, so Version is never null.
        init => _version = value ?? "";
    }
}

/// <summary>
/// Enums travel as snake_case names. An unknown name or a null reads as the enum's default value.
/// </summary>
public sealed class WireEnumConverter<T> : JsonConverter<T> where T : struct, Enum
{
    private static readonly Dictionary<string, T> ByName = Enum.GetValues<T>().ToDictionary(WireName);
    private static readonly Dictionary<T, string> ByValue = Enum.GetValues<T>().ToDictionary(v => v, WireName);

    /// <summary>
    /// Puts an underscore before each uppercase letter after the first and lowercases everything:
    /// "NotFound" becomes "not_found" and "HTTPError" becomes "h_t_t_p_error".
    /// </summary>
    private static string WireName(T value)
    {
        var name = value.ToString();
        var wire = new StringBuilder(name.Length + 4);
        for (var i = 0; i < name.Length; i++)
        {
            if (char.IsUpper(name[i]) && i > 0)
                wire.Append('_');
            wire.Append(char.ToLowerInvariant(name[i]));
        }
        return wire.ToString();
    }

    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
            return default;
        if (reader.TokenType != JsonTokenType.String)
            throw new JsonException("expected a string for " + typeof(T).Name);
        // A string that matches no member's wire name yields default(T), the zero value.
        return ByName.GetValueOrDefault(reader.GetString()!, default);
    }

    /// <summary>
    /// Only named members are in the table, so any other value throws KeyNotFoundException.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        => writer.WriteStringValue(ByValue[value]);
}

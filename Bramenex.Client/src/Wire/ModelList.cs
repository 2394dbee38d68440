using Bramenex.Client.Wire.Validation;
using System.Text.Json.Serialization;
namespace Bramenex.Client.Wire;

/// <summary>Models the configured provider can run. Not a command.</summary>
public sealed record ModelList
{
    /// <summary>
    /// Absent from the payload, Models stays empty; any assigned list passes through ValueList.Of.
    /// </summary>
    [JsonConverter(typeof(ValueListConverter<ModelInfo>))]
    public IReadOnlyList<ModelInfo> Models { get; init => field = ValueList.Of(value); } = ValueList<ModelInfo>.Empty;
}

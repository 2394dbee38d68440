using System.Text.Json.Serialization;
namespace Bramenex.Client.Wire;

/// <summary>One directory entry from Core: `Name` / `Description` / `Url`;
/// a missing value reads as "".</summary>
public sealed record DirectoryService
{
    /// <summary>
    /// A JSON null also lands as "", so display code like Host never sees null.
    /// </summary>
    public string Name { get; init => field = value ?? ""; } = "";
    public string Description { get; init => field = value ?? ""; } = "";
    public string Url { get; init => field = value ?? ""; } = "";
}

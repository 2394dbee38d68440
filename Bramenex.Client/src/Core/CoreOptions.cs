namespace Bramenex.Client.Core;

/// <summary>
/// What the supervisor needs to launch <c>coworkd</c>: the child's environment, the data directory it sits over, and the
/// bundled binary.
/// </summary>
public sealed record CoreOptions
{
    /// <summary>The environment the child is launched with; with <see cref="AllowAttach"/>, <c>COWORKD_URL</c> here means attach, not launch.</summary>
    public required IReadOnlyDictionary<string, string> Environment { get; init; }

    /// <summary>The data directory.</summary>
    public required string DataDir { get; init; }

    /// <summary>The bundled daemon to launch.</summary>
    public required string Binary { get; init; }

    /// <summary>The bundled PDF tool's path; null to leave the choice to the core.</summary>
    public string? PdfTool { get; init; }

    /// <summary>The bundled transcription tool's path; null to leave the choice to the core.</summary>
    public string? AsrTool { get; init; }

    /// <summary>Whether the supervisor will attach to a core a debug environment already points at.</summary>
    public bool AllowAttach { get; init; }

    /// <summary>How long to wait for the child's handshake line before killing it.</summary>
    public TimeSpan HandshakeTimeout { get; init; } = TimeSpan.FromSeconds(15);
}

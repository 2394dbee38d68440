namespace Bramenex.Client.Api;

/// <summary>
/// A call to the core that failed: <see cref="Code"/> is the core's machine-readable code (from the error body
/// <c>{"error":{"code","message"}}</c>, or one the client sets itself such as <c>core_down</c>), <see cref="Status"/>
/// the HTTP status when the core answered at all.
/// </summary>
public sealed class CoreException(string code, string message = "", int? status = null, Exception? inner = null)
    : Exception(message, inner)
{
    public string Code { get; } = code;

    /// <summary>Null when no answer came back (no connection, no handshake).</summary>
    public int? Status { get; } = status;

    /// <summary>The core could not be reached. Typed as Exception so callers can keep other failures in the same variable.</summary>
    public static Exception CoreDown(string message) => new CoreException("core_down", message);
}

namespace Bramenex.Client.Core;

/// <summary>
/// What the supervisor asks of one <c>coworkd</c> launch: the resolved binary and the environment it is launched with, its
/// <c>COWORKD_URL</c>/<c>COWORKD_PATH</c> filtered out — the supervisor's control variables are not the child's.
/// </summary>
/// <param name="Executable">The resolved binary to launch.</param>
/// <param name="Environment">The environment the child is launched with.</param>
public sealed record CoreStartInfo(string Executable, IReadOnlyDictionary<string, string> Environment);

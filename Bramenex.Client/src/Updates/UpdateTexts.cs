namespace Bramenex.Client.Updates;

/// <summary>
/// German text of the update question.
/// </summary>
public static class UpdateTexts
{
    /// <summary>The title of the question put once a release is ready to install.</summary>
    public static string ReadyTitle(string version) => $"Bramenex {version} ist bereit";
}

namespace Bramenex.Client.Background;

/// <summary>Shows a toast.</summary>
public interface INotifications
{
    /// <summary>
    /// Returns nothing, so the caller cannot learn whether the toast appeared.
    /// </summary>
    void Show(Notice notice);
}

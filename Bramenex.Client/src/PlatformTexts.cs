using Desktop = Bramenex.Client.Desktop;

namespace Bramenex.Client;

/// <summary>
/// Тексты, формулировка которых зависит от десктопа: для Linux берётся отдельный
/// вариант, для остальных — вариант для Windows.
/// </summary>
public static class PlatformTexts
{
    /// <summary>
    /// Десктоп, по которому выбирается формулировка, если он не передан явно.
    /// </summary>
    public static Desktop Desktop { get; set; }

    /// <summary>
    /// <paramref name="on"/> — необязательный десктоп, для которого нужен текст;
    /// если он не задан, берётся <see cref="Desktop"/>.
    /// </summary>
    public static string StartAtLogin(Desktop? on = null) => Pick(on, SettingsTexts.General_StartAtLogin, SettingsTexts.General_StartAtLogin_Linux);
    /// <summary>
    /// Each helper passes the Windows text first and the Linux variant second; Pick relies on that
    /// order.
    /// </summary>
    public static string PagePlaceholder(Desktop? on = null) => Pick(on, Texts.Page_Placeholder, Texts.Page_Placeholder_Linux);
    public static string ErrorKeyStore(Desktop? on = null) => Pick(on, Texts.Error_KeyStore, Texts.Error_KeyStore_Linux);
    public static string ErrorSecretsLocked(Desktop? on = null) => Pick(on, Texts.Error_SecretsLocked, Texts.Error_SecretsLocked_Linux);
    public static string RecorderDenied(Desktop? on = null) => Pick(on, Texts.Recorder_Denied, Texts.Recorder_Denied_Linux);
    public static string RecorderSilent(Desktop? on = null) => Pick(on, Texts.Recorder_Silent, Texts.Recorder_Silent_Linux);
    public static string RecorderOpenSettings(Desktop? on = null) => Pick(on, Texts.Recorder_OpenSettings, Texts.Recorder_OpenSettings_Linux);

    /// <summary>
    /// A null argument falls back to the shared Desktop property, so one platform's wording can be
    /// asked for without changing it. Every value other than Linux gets the Windows text.
    /// </summary>
    private static string Pick(Desktop? on, string windows, string linux)
        => (on ?? Desktop) != Desktop.Linux ? windows : linux;
}

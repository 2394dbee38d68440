using Bramenex.Client.Api;

namespace Bramenex.Client;

/// <summary>Локализация ошибок для показа пользователю.</summary>
public static class ErrorTexts
{
    /// <summary>Переводит <see cref="CoreException.Code"/> в понятную фразу, иначе — общую.</summary>
    public static string For(Exception error) => (error as CoreException)?.Code switch
    {
        "no_connection"           => Texts.Error_NoConnection,
        "bad_key"                 => Texts.Error_BadKey,
        "unreachable"             => Texts.Error_Unreachable,
        "not_found"               => Texts.Error_NotFound,
        "invalid"                 => Texts.Error_Invalid,
        "busy"                    => Texts.Error_Busy,
        "upstream"                => Texts.Error_Upstream,
        "signed_out"              => Texts.Error_SignedOut,
        "forbidden"               => Texts.Error_Forbidden,
        "core_missing"            => Texts.Error_CoreMissing,
        "core_down"               => Texts.Error_CoreDown,
        "key_store"               => PlatformTexts.ErrorKeyStore(),
        "secrets_locked"          => PlatformTexts.ErrorSecretsLocked(),
        _                         => Texts.Error_Other
    };
}

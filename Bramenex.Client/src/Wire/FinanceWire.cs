/*
 * Connector record and the bodies for creating a connector or a mailbox; most optional members
 * default to null.
 */
using System.Text.Json.Serialization;

namespace Bramenex.Client.Wire
{
    /// <summary>Connector.</summary>
    public sealed record Connector(
        Guid Id, string Name, string Status,
        string? MailAddress = null, string? ProfileName = null);

    namespace SettingsBodies {
        /// <summary>
        /// Links a profile by id, whereas Connector carries only a ProfileName.
        /// </summary>
        public sealed record NewConnector(
            string Name, string? MailAddress = null, Guid? ProfileId = null);
        public sealed record NewMailbox(string Email, string Password);
    }
}

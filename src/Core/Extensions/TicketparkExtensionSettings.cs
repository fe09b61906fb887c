/*
 * Configuration for the booking API extension; TicketparkApiClient's settings constructor reads
 * Url, Host, ClientKey, ClientSecret, Username and Password from it.
 */
using System.ComponentModel.DataAnnotations;
using Zalrotor.Core.Definitions;

namespace Zalrotor.Core.Extensions
{
    public class TicketparkExtensionSettings: ExtensionSettingsBase
    {
        public const string TICKETPARK_ARTICLE_PREFIX = "TP_";

        [Required]
        public string Url { get; set; }
        /// <summary>
        /// Inserted as the host segment of the show and reservation request paths.
        /// </summary>
        [Required]
        public string Host { get; set; }
        [Required]
        [Obscured]
        public string ClientKey { get; set; }
        [Required]
        [Obscured]
        public string ClientSecret { get; set; }
        [Required]
        [Obscured]
        public string Username { get; set; }
        [Required]
        [Obscured]
        public string Password { get; set; }
        [ActiveStateRequired]
        public int ShowEventUpToDays { get; set; }
        [Readonly]
        public string LastError { get; set; }
    }
}

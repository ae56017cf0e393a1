/*
 * Shared literals: colour strings for hover and text, a fixed app GUID, a not-found message, and
 * two OAuth client values kept in static properties that stay null until assigned.
 */
namespace Onboard.UI.Resources
{
    public static class Constants
    {
        public const string BLUE_HOVER_HEX = "#FFE2F3FC";
        public const string BLUE_HOVER_BORDER_HEX = "#FF259ED9";
        public const string GRAY_TEXT_HEX = "#FF666666";
        public const string GREEN_HOVER_HEX = "#E9F6FC";

        public const string AppId = "8A7109FB-CE8C-4ADA-84A7-2A499AF86459";
        public const string ItemNotFoundString = "Item not found";

        /// <summary>
        /// The OAuth client of the selected environment, set by EnvironmentManager.
        /// </summary>
        public static string OAuthClientId { get; set; }
        /// <summary>
        /// Like OAuthClientId, this is writable and shared across the whole process.
        /// </summary>
        public static string OAuthClientSecret { get; set; }
    }
}

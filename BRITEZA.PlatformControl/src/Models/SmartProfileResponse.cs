/*
 * Models the smart profile JSON, where SmartProfileApiResponse wraps a config object that
 * deserializes into SmartProfileResponse. Lowercase properties bind by their own names, while the
 * library fields and whid use JsonPropertyName to map snake_case keys onto PascalCase properties.
 */
using System.Text.Json.Serialization;

namespace BRITEZA.PlatformControl.Models
{
    /// <summary>
    /// Match from API "config" object
    /// </summary>
    public class SmartProfileResponse
    {
        /// <summary>
        /// These property names serve as the JSON keys, so renaming one breaks binding unless a
        /// JsonPropertyName attribute is added.
        /// </summary>
        public int id { get; set; }
        public int igdbid { get; set; }
        public int upscaling { get; set; }
        public int framegen { get; set; }
        public int raytrace { get; set; }
        public int powergpu { get; set; }
        public string? device_snapshot { get; set; }
        public string? title { get; set; }
        public int afmf_ready { get; set; }
        public int rsr_ready { get; set; }
        public int fsr { get; set; }
        public int file_replace { get; set; }
        public string? changes { get; set; }
        public string? steps { get; set; }
        public int res_width { get; set; }
        public int res_height { get; set; }

        // Library identification fields (optional, populated for third-party library games)
        [JsonPropertyName("display_config_path")]
        public string? DisplayConfigPath { get; set; }
        [JsonPropertyName("library_source")]
        public string? LibrarySource { get; set; }
        [JsonPropertyName("game_id")]
        public string? GameId { get; set; }

        /// <summary>
        /// Declared as int, so a response without whid leaves 0.
        /// </summary>
        [JsonPropertyName("whid")]
        public int WhId { get; set; }
    }

    public class SmartProfileApiResponse
    {
        /// <summary>
        /// Stays null when the JSON has no config key, so callers need a null check.
        /// </summary>
        [JsonPropertyName("config")]
        public SmartProfileResponse? Config { get; set; }
    }
}

/*
 * Holds the application settings that ConfigurationFile reads and writes as JSON: main-menu
 * buttons, threshold colors, threshold values per group and two yearly hour counts.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALRAREX.Application.Configuration
{
    public class Application
    {
        [JsonIgnore]
        public const string FILE_NAME = "app.ralrarex4dsettings";

        public const string DEFAULTS_FILE_NAME = "default.ralrarex4dsettings";

        /// <summary>
        /// With NullValueHandling.Ignore a null property is left out of the written JSON, and a key
        /// absent from the file leaves the property null after loading.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, MainMenuButton> MainMenu { get; set; }

        /// <summary>
        /// This property has no such attribute, so a null array is written as an explicit JSON
        /// null.
        /// </summary>
        public GrenzwertColorSetting[] GrenzwertColors { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public GrenzwertTypSettings Grenzwerte { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? StundenProJahrPersonal { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? StundenProJahrBevoelkerung { get; set; }
    }
}

/*
 * Groups one GrenzwertTypSetting each for Geraete, Bevoelkerung and Personal. A null group is
 * omitted when written, and a group missing from the JSON stays null after loading.
 */
using Newtonsoft.Json;

namespace RALRAREX.Application.Configuration
{
    public class GrenzwertTypSettings
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public GrenzwertTypSetting Geraete { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public GrenzwertTypSetting Bevoelkerung { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public GrenzwertTypSetting Personal { get; set; }

        public GrenzwertTypSettings()
        {

        }
    }
}

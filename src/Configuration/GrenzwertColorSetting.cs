/*
 * Pairs a threshold value with a color string; a null Grenzwert is left out of the JSON.
 */
using Newtonsoft.Json;

namespace RALRAREX.Application.Configuration
{
    public class GrenzwertColorSetting
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? Grenzwert { get; set; }

        public string Color { get; set; }
    }
}

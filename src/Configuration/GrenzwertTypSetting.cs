/*
 * One threshold pair, uSvPerHour and mSvPerAnno. Either value may be null and is then omitted from
 * the JSON, and the parameterless constructor lets the deserializer create instances.
 */
using Newtonsoft.Json;

namespace RALRAREX.Application.Configuration
{
    public class GrenzwertTypSetting
    {
        public GrenzwertTypSetting()
        {

        }
        public GrenzwertTypSetting(double? uSvPerHour, double? mSvPerAnno)
        {
            this.uSvPerHour = uSvPerHour;
            this.mSvPerAnno = mSvPerAnno;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? uSvPerHour { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? mSvPerAnno { get; set; }
    }
}

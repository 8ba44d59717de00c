/*
 * x/y coordinate pair serialized by Json.NET and used as polygon vertices; the parameterless
 * constructor starts it at the origin (0, 0).
 */
using Newtonsoft.Json;

namespace Reef
{
    public class REEF_Point
    {
        [JsonProperty("x")]
        public double X { get; set; }
        [JsonProperty("y")]
        public double Y { get; set; }

        public REEF_Point()
        {
            X = 0.0;
            Y = 0.0;
        }

        public REEF_Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}

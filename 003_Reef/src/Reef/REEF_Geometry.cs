/*
 * Abstract base for target shapes: Json.NET writes a className and a numeric geometryType, and a
 * subclass sets both and implements ContainsPoint for hit testing.
 */
using Newtonsoft.Json;

namespace Reef
{
    public abstract class REEF_Geometry
    {
        #region Geometry codes used for serialization purposes
        public const ushort REEF_GEOMETRY_TYPE_UNKNOWN = 0x00;
        public const ushort REEF_GEOMETRY_TYPE_POLYGON = 0x01;
        public const ushort REEF_GEOMETRY_TYPE_CIRCLE = 0x02;
        #endregion

        [JsonProperty("className")]
        protected string ClassName { get; set; }

        [JsonProperty("geometryType")]
        public int GeometryType { get; set; }

        /// <summary>
        /// A bare base instance reports type 0, the unknown code, until a subclass sets its own.
        /// </summary>
        public REEF_Geometry()
        {
            GeometryType = REEF_GEOMETRY_TYPE_UNKNOWN;
        }

        public abstract bool ContainsPoint(double x, double y);
    }
}

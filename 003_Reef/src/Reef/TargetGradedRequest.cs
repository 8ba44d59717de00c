/*
 * Body sent by GradeTargetQuestion: a list of correct locations, each wrapping a geometry such as
 * a REEF_Polygon.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    [Serializable]
    public class TargetGradedRequest
    {
        public TargetGradedRequest() 
        {
            CorrectLocations = new List<TargetGradeLocationData>();
        }

        [JsonProperty("correctLocations")]
        public List<TargetGradeLocationData> CorrectLocations { get; set; }
    }

    [Serializable]
    public class TargetGradeLocationData
    {
        [JsonProperty("geometry")]
        public REEF_Geometry Geometry { get; set; }

        /// <summary>
        /// The default constructor supplies an empty polygon, so Geometry is set before any
        /// coordinates are added.
        /// </summary>
        public TargetGradeLocationData()
        {
            Geometry = new REEF_Polygon();
        }

        /// <summary>
        /// Picks the shape from the type code. Any code other than circle, unknown included, builds
        /// a polygon from parameters, which must then be a List&lt;REEF_Point&gt;, or the cast
        /// throws InvalidCastException.
        /// </summary>
        public TargetGradeLocationData(int type, object parameters)
        {
            switch (type)
            {
                case REEF_Geometry.REEF_GEOMETRY_TYPE_CIRCLE:
                    break;
                default:
                case REEF_Geometry.REEF_GEOMETRY_TYPE_POLYGON:
                    CreatePolygonTarget((List<REEF_Point>)parameters);
                    break;
            }
        }

        private void CreatePolygonTarget(List<REEF_Point> polyPoints)
        {
            REEF_Polygon geometry = new REEF_Polygon();
            // The caller's list becomes the polygon's coordinates directly, so later changes to
            // that list show up in the geometry.
            geometry.Coordinates = polyPoints;
            Geometry = geometry;
        }
    }
}

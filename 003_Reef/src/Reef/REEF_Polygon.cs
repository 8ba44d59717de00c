using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using Newtonsoft.Json;

namespace Reef
{
    public class REEF_Polygon : REEF_Geometry
    {
        private const int TOLERANCE_SCALE = 1000;

        [JsonProperty("coordinates")]
        public List<REEF_Point> Coordinates { get; set; }

        public REEF_Polygon()
        {
            ClassName = "REEF_Polygon";
            GeometryType = REEF_GEOMETRY_TYPE_POLYGON;
            Coordinates = new List<REEF_Point>();
        }
        /// <summary>
        /// ContainsPoint uses a scaling matrix by TOLERANCE_SCALE to allow for a more 
        /// accurate check for whether or not a point is in the polygon. Around the
        /// edge of the polygon, polygon containment was being underreported before this change.
        /// 
        /// This function ensures that the field is the same scale as the polyong.
        /// </summary>
        /// <returns><c>true</c>, if point was containsed, <c>false</c> otherwise.</returns>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public override bool ContainsPoint(double x, double y)
        {
            var firstPoint = this.Coordinates [0];
            var pathSegments = new List<LineSegment> ();
            for (int i = 1; i < this.Coordinates.Count; i++) {
                var currentPoint = Coordinates [i];
                var s = new LineSegment (new Point (currentPoint.X * TOLERANCE_SCALE, currentPoint.Y * TOLERANCE_SCALE), false);
                s.IsSmoothJoin = false;
                pathSegments.Add (s);
            }

            var pf = new PathFigure (new Point (firstPoint.X * TOLERANCE_SCALE, firstPoint.Y * TOLERANCE_SCALE), pathSegments, true);

            var pg = new PathGeometry (new PathFigure [] { pf });
            return pg.FillContains (new Point (x * TOLERANCE_SCALE, y * TOLERANCE_SCALE), 1e-6, ToleranceType.Absolute);
        }
    }
}

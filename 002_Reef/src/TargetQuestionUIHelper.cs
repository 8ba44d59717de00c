/*
 * Builds the WPF shapes that draw target-question answer regions over an image. Region polygons
 * are stored in coordinates divided by the image's longer side: MakeConvertedReefGeometry produces
 * them from a drawn rectangle, and MakeConvertedGeometry turns them back into image-sized path
 * geometries centered on the origin. Those geometries can be unioned with MakeCombinedGeometry and
 * then subtracted from an image-sized rectangle to dim everything outside the regions.
 * MakeCorrectAnswerRegion draws a region with an animated dashed border.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Reef
{
    /// <summary>
    /// This class is used to avoid code duplication between the Authoring UI and Reefer UI for Target question displaying
    /// </summary>
    public static class TargetQuestionUIHelper
    {
        // facilitates culling a circle from a polygon/polygons
        // first make a combined path of polygons (see MakeCombinedGeometry and MakeConvertedGeometry)
        // next make a rectangle equal to the shape of your referenced image, take it's combine mode as excluding, geometry one as rectangle, and geometry two as the combined polygons. As long as it is above and rendered on top of the original image, your scrambling will work.

        static SolidColorBrush answerRegionBrush = new SolidColorBrush(Color.FromArgb(179, 68, 136, 0));
        /// <summary>
        /// Both border brushes are opaque, black for one dash set and white for the other, and the
        /// two sets alternate along the same outline.
        /// </summary>
        static SolidColorBrush answerRegionBorderBrush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
        static SolidColorBrush answerRegionBorderBrushAlt = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        /// <summary>
        /// Alpha 102 of 255 is about 40% opacity, so the dimmed area outside the answer regions
        /// still shows the image.
        /// </summary>
        static SolidColorBrush negativeSpaceBrush = new SolidColorBrush(Color.FromArgb(102, 0, 0, 40));
        static SolidColorBrush dotBorder = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        /// <summary>
        /// Alpha 1 is practically invisible, yet unlike a null fill it still makes a shape's
        /// interior respond to hit testing.
        /// </summary>
        public static SolidColorBrush cornerCenterRenderBrush = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
        public static SolidColorBrush cornerRenderBrush = new SolidColorBrush(Color.FromArgb(179, 6, 120, 182));
        public static SolidColorBrush dotBrush = new SolidColorBrush(Color.FromArgb(179, 6, 120, 182));
        public static SolidColorBrush dotIncorrectBrush = new SolidColorBrush(Color.FromArgb(179, 204, 17, 0));
        public static SolidColorBrush dotCorrectBrush = new SolidColorBrush(Color.FromArgb(179, 68, 132, 0));

        /// <summary>
        /// Freezing makes each shared brush unmodifiable and usable from any thread, so a later
        /// change to one of the public brushes throws InvalidOperationException instead of
        /// recoloring every shape that uses it.
        /// </summary>
        static TargetQuestionUIHelper()
        {
            answerRegionBrush.Freeze();
            answerRegionBorderBrush.Freeze();
            answerRegionBorderBrushAlt.Freeze();
            negativeSpaceBrush.Freeze();
            dotBorder.Freeze();
            cornerCenterRenderBrush.Freeze();
            cornerRenderBrush.Freeze();
            dotBrush.Freeze();
            dotIncorrectBrush.Freeze();
            dotCorrectBrush.Freeze();
        }



        /// <summary>
        /// Makes a dot with both spacial props and aesthetic props set. (i.e no defaults will have to be changed)
        /// </summary>
        /// <returns>a final shape to place in a XAML object</returns>
        public static Ellipse MakeUnfilledDot()
        {
            // Each call returns a new ellipse because a WPF element can have only one parent; with
            // no Fill, only the 1-pixel white ring is drawn.
            Ellipse ell = new Ellipse();
            ell.Stroke = dotBorder;
            ell.StrokeThickness = 1.0;
            ell.Width = 10;
            ell.Height = 10;

            return ell;
        }

        public static REEF_Geometry MakeConvertedReefGeometry(RectangleGeometry rectGeometry, double imageWidth, double imageHeight)
        {

            List<REEF_Point> rendering_points = new List<REEF_Point>();
            // Both axes are divided by the longer image side so the aspect ratio is kept; for an
            // 800x600 image a corner at (200,150) becomes (0.25, 0.1875), and
            // MakeConvertedGeometry reverses this.
            double max_side_length = Math.Max(imageWidth, imageHeight);
            rendering_points.Add(new REEF_Point(rectGeometry.Bounds.TopLeft.X / max_side_length, rectGeometry.Bounds.TopLeft.Y / max_side_length));
            rendering_points.Add(new REEF_Point(rectGeometry.Bounds.TopRight.X / max_side_length, rectGeometry.Bounds.TopRight.Y / max_side_length));
            rendering_points.Add(new REEF_Point(rectGeometry.Bounds.BottomRight.X / max_side_length, rectGeometry.Bounds.BottomRight.Y / max_side_length));
            rendering_points.Add(new REEF_Point(rectGeometry.Bounds.BottomLeft.X / max_side_length, rectGeometry.Bounds.BottomLeft.Y / max_side_length));
            REEF_Polygon rendering_polygon = new REEF_Polygon();
            rendering_polygon.Coordinates = rendering_points;

            return rendering_polygon;
        }
        /// <summary>
        /// Makes a List of Geometry for association with a Shape(s)
        /// </summary>
        /// <param name="geometries"></param>
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        /// <returns>A list of Geometry for association with a Shape(s)</returns>
        public static List<Geometry> MakeConvertedGeometry(List<REEF_Geometry> geometries, double imageWidth, double imageHeight)
        {
            return MakeConvertedGeometry(geometries, imageWidth, imageHeight, new ScaleTransform(1, 1), new TranslateTransform(0, 0));
        }

        public static List<Geometry> MakeConvertedGeometry(List<REEF_Geometry> geometries, double imageWidth, double imageHeight, ScaleTransform scaleTransform, TranslateTransform translateTransform)
        {

            List<Geometry> converted = new List<Geometry>();

            foreach (REEF_Geometry g in geometries)
            {
                // Only polygons produce output, and a geometry of any other type is skipped, so
                // the result can be shorter than the input and its indexes need not match.
                switch (g.GeometryType)
                {
                    case REEF_Geometry.REEF_GEOMETRY_TYPE_POLYGON:

                        REEF_Polygon p = (REEF_Polygon)g;

                        // The first coordinate becomes the figure's start point and is read
                        // unconditionally, so each polygon needs at least one point.
                        REEF_Point currentRPoint = p.Coordinates[0];
                        List<LineSegment> segments = new List<LineSegment>();
                        for (int i = 1; i < p.Coordinates.Count; i++)
                        {
                            REEF_Point r = p.Coordinates[i];
                            // Each point is scaled by the longer side, shifted so the image center
                            // is the origin, translated, and then scaled; for an 800x600 image
                            // (0.25, 0.1875) maps to (-200, -150), and with X translation 10 and X
                            // scale 2 the x becomes (-200+10)*2 = -380.
                            LineSegment ls = new LineSegment(new Point((r.X * Math.Max(imageWidth, imageHeight) - (imageWidth / 2.0) + translateTransform.X) * scaleTransform.ScaleX, (r.Y * Math.Max(imageWidth, imageHeight) - (imageHeight / 2.0) + translateTransform.Y) * scaleTransform.ScaleY), true);
                            segments.Add(ls);
                        }
                        // The closed flag adds the edge from the last point back to the first, so
                        // the stored list need not repeat its start point.
                        PathFigure polygonFigure1 = new PathFigure(new Point((currentRPoint.X * Math.Max(imageWidth, imageHeight) - (imageWidth / 2.0) + translateTransform.X) * scaleTransform.ScaleX, (currentRPoint.Y * Math.Max(imageWidth, imageHeight) - (imageHeight / 2.0) + translateTransform.Y) * scaleTransform.ScaleY), segments, true);
                        PathGeometry pg = new PathGeometry(new PathFigure[] { polygonFigure1 });
                        converted.Add(pg);
                        break;
                }
            }

            return converted;
        }

        public static CombinedGeometry MakeCombinedGeometry(List<Geometry> geometryList)
        {
            // Starting from null means an empty list returns null, and the first union pairs null
            // with the first geometry.
            CombinedGeometry combined = null;

            foreach (Geometry g in geometryList)
            {
                CombinedGeometry current = new CombinedGeometry();
                current.GeometryCombineMode = GeometryCombineMode.Union;
                current.Geometry1 = combined;
                current.Geometry2 = g;
                // Each pass wraps the previous result, giving a left-nested chain of unions, so
                // three geometries yield Union(Union(Union(null, g0), g1), g2).
                combined = current;
            }
            return combined;
        }

        public static List<UIElement> MakeCorrectAnswerRegion(Geometry geometry)
        {
            // Each second the offset moves by 6, two full dash-plus-gap periods of the 3,3
            // pattern, so each repeat restarts without a visible jump and the dashes appear to
            // crawl.
            DoubleAnimation dashAnimation = new DoubleAnimation(0, 6, new Duration(TimeSpan.FromSeconds(1)), FillBehavior.Stop);
            dashAnimation.RepeatBehavior = RepeatBehavior.Forever;
            dashAnimation.AutoReverse = false;
            dashAnimation.Freeze();

            // Create first segment of dashed path
            Path path = new Path() { Data = geometry, Fill = answerRegionBrush, Stroke = answerRegionBorderBrush, StrokeThickness = 2, StrokeDashCap = PenLineCap.Round, StrokeDashArray = new DoubleCollection(new double[] { 3, 3 }) };
            path.BeginAnimation(Path.StrokeDashOffsetProperty, dashAnimation);

            // Starting 3 units ahead, exactly one dash length, puts this path's white dashes in
            // the gaps of the first path's black dashes, and both paths advance at the same rate.
            DoubleAnimation dashAnimation2 = new DoubleAnimation(3, 9, new Duration(TimeSpan.FromSeconds(1)), FillBehavior.Stop);
            dashAnimation2.RepeatBehavior = RepeatBehavior.Forever;
            dashAnimation2.AutoReverse = false;
            dashAnimation2.Freeze();

            // Create second segment of dashed path
            Path path2 = new Path() { Data = geometry, Stroke = answerRegionBorderBrushAlt, StrokeThickness = 2, StrokeDashCap = PenLineCap.Round, StrokeDashArray = new DoubleCollection(new double[] { 3, 3 }), StrokeDashOffset = 3 };
            path2.BeginAnimation(Path.StrokeDashOffsetProperty, dashAnimation2);

            // The filled path is listed first, so adding the elements in order draws the
            // white-dash outline on top of it.
            var result = new List<UIElement>();
            result.Add(path);
            result.Add(path2);

            // NOTE - both paths have the same Geometry

            return result;
        }

        public static CombinedGeometry MakeNegativeSpaceOverlayGeometry(CombinedGeometry combined, double imageWidth, double imageHeight)
        {
            return MakeNegativeSpaceOverlayGeometry(combined, imageWidth, imageHeight, new ScaleTransform(1, 1), new TranslateTransform(0, 0));
        }

        public static CombinedGeometry MakeNegativeSpaceOverlayGeometry(CombinedGeometry combined, double imageWidth, double imageHeight, ScaleTransform scaleTransform, TranslateTransform translateTransform)
        {
            if (combined != null)
            {
                // The rectangle is centered on the origin to match the centered coordinates from
                // MakeConvertedGeometry; for 800x600 it spans -400..400 by -300..300.
                RectangleGeometry rect = new RectangleGeometry(new Rect((-imageWidth / 2.0), (-imageHeight / 2.0), imageWidth, imageHeight));

                // The children apply in order, translate then scale, which matches the (point +
                // translation) * scale order used for the region points.
                TransformGroup tg = new TransformGroup();
                tg.Children.Add(translateTransform);
                tg.Children.Add(scaleTransform);
                rect.Transform = tg;

                // subtract combined Geometry from Rectangle Geometry
                CombinedGeometry combinedNegative = new CombinedGeometry();
                // Exclude keeps the part of Geometry1 not covered by Geometry2, so the result is
                // the image area outside every answer region.
                combinedNegative.GeometryCombineMode = GeometryCombineMode.Exclude;
                combinedNegative.Geometry1 = rect;
                combinedNegative.Geometry2 = combined;

                return combinedNegative;
            }
            else
            {
                return null;
            }
        }

        public static Path MakeNegativeSpaceOverlay(CombinedGeometry combinedGeometry)
        {
            // The overlay has only the translucent dark fill and no stroke; a null input passes
            // through as null, so the result must be checked before it is added to a panel.
            if (combinedGeometry != null)
            {
                Path negPath = new Path() { Data = combinedGeometry, Fill = negativeSpaceBrush };
                return negPath;
            }

            return null;
        }
    }
}

/*
 * Draws and drags one handle on a rectangular Path: a small square at one corner, or a filled body
 * for the center handle. Mouse down records where the handle sat relative to the cursor and
 * captures the mouse. Each move turns the cursor shift into a new handle point, passes it through
 * the bounding delegate, then rewrites the rectangle's four points in the path geometry. After
 * each rewrite the shared group redraws the rectangle's handles and the resize delegate gets the
 * new bounds. The geometry must be one figure whose start point and first three line segments are
 * its corners, clockwise from top left.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Reef
{
    public class CornerBoxAdorner : Adorner
    {
        private const Double CORNER_RECT_SIZE = 10;

        /// <summary>
        /// Flags choosing which handle this is; a corner needs both a vertical and a horizontal
        /// flag, and CENTER is only honoured when no corner pair matches.
        /// </summary>
        private ConerBoxAdornerEdge conerBoxAdornerEdge;
        private OnResizeCompleteDelegate OnResizeCompleteDelegate;
        private PointBoundingDelegate PointBoundingDelegate;

        /// <summary>
        /// True from mouse down until mouse up; a second mouse down during a drag is ignored, and
        /// moves outside a drag change nothing.
        /// </summary>
        private Boolean isDragging;
        private Point mouseDownPosition;
        private Point mouseDownParentPosition;
        /// <summary>
        /// Cursor position minus the handle point at mouse down, kept so the handle does not jump
        /// onto the cursor when the drag starts.
        /// </summary>
        private Point handleGrabOffset;

        /// <summary>
        /// Set by the owner after construction; while null, moving this handle does not redraw its
        /// sibling handles.
        /// </summary>
        public CornerBoxAdornerGroup CornerBoxAdornerGroup { get; set; }

        public CornerBoxAdorner(UIElement adornedElement, ConerBoxAdornerEdge conerBoxAdornerEdge, PointBoundingDelegate PointBoundingDelegate, OnResizeCompleteDelegate OnResizeCompleteDelegate) : base(adornedElement)
        {
            this.conerBoxAdornerEdge = conerBoxAdornerEdge;
            this.PointBoundingDelegate = PointBoundingDelegate;
            this.OnResizeCompleteDelegate = OnResizeCompleteDelegate;

            this.MouseDown += new MouseButtonEventHandler(BoxAdorner_MouseDown);
            this.MouseMove += new MouseEventHandler(BoxAdorner_MouseMove);
            this.MouseUp += new MouseButtonEventHandler(BoxAdorner_MouseUp);
        }

        private void BoxAdorner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!isDragging)
            {
                isDragging = true;

                var element = sender as UIElement;
                // Two origins are recorded: the position on this adorner is the base for the new
                // point, while the parent position is the reference that later cursor shifts are
                // measured against.
                this.mouseDownPosition = e.GetPosition(element);
                this.mouseDownParentPosition = e.GetPosition(VisualTreeHelper.GetParent(element) as UIElement);

                // Reads the corner from the live geometry, so the offset reflects the rectangle as
                // it stands at this moment.
                var bounds = ((AdornedElement as Path).Data as PathGeometry);
                var figure = bounds.Figures[0];

                Point? handlePoint = null;
                if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.RIGHT)) == (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.RIGHT))
                {
                    handlePoint = (figure.Segments[0] as LineSegment).Point;
                }
                else if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.RIGHT)) == (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.RIGHT))
                {
                    handlePoint = (figure.Segments[1] as LineSegment).Point;
                }
                else if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.LEFT)) == (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.LEFT))
                {
                    handlePoint = (figure.Segments[2] as LineSegment).Point;
                }
                else if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.LEFT)) == (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.LEFT))
                {
                    handlePoint = figure.StartPoint;
                }
                else if ((conerBoxAdornerEdge & ConerBoxAdornerEdge.CENTER) == ConerBoxAdornerEdge.CENTER)
                {
                    // The center handle's point is the midpoint of the top-left and bottom-right
                    // corners; for start (0,0) and end (40,20) that is (20,10).
                    var startPoint = figure.StartPoint;
                    var endPoint = (figure.Segments[1] as LineSegment).Point;
                    handlePoint = new Point((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

                    // Only the center drag changes the cursor; mouse up resets the override for
                    // every handle.
                    Mouse.OverrideCursor = Cursors.SizeAll;
                }

                this.handleGrabOffset = new Point(mouseDownPosition.X - handlePoint.Value.X, mouseDownPosition.Y - handlePoint.Value.Y);

                // Capturing keeps move and up events arriving here even after the cursor leaves
                // the small handle area.
                element.CaptureMouse();
            }
        }

        private void BoxAdorner_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                var element = sender as UIElement;
                var compositeElement = VisualTreeHelper.GetParent(element) as UIElement;
                var elementCursorPos = e.GetPosition(compositeElement);

                var changeX = elementCursorPos.X - this.mouseDownParentPosition.X;
                var changeY = elementCursorPos.Y - this.mouseDownParentPosition.Y;

                // Equals the handle point at mouse down plus the cursor shift. Example: handle at
                // (100,50) and mouse down at (103,52) give an offset of (3,2); a later shift of 10
                // right and 4 down yields (103+10-3, 52+4-2) = (110,54).
                Point newPoint = new Point(this.mouseDownPosition.X + changeX - this.handleGrabOffset.X, this.mouseDownPosition.Y + changeY - this.handleGrabOffset.Y);

                // The size passed along with the point is the rectangle's body size for the center
                // handle and zero for any corner handle.
                Size? nullableElementBodySize = null;
                if ((conerBoxAdornerEdge & ConerBoxAdornerEdge.CENTER) == ConerBoxAdornerEdge.CENTER)
                {
                    var bounds = ((AdornedElement as Path).Data as PathGeometry);
                    var figure = bounds.Figures[0];

                    var startPoint = figure.StartPoint;
                    var endPoint = (figure.Segments[1] as LineSegment).Point;
                    nullableElementBodySize = new Size(Math.Abs(endPoint.X - startPoint.X), Math.Abs(endPoint.Y - startPoint.Y));
                }
                else
                {
                    nullableElementBodySize = new Size(0, 0);
                }

                // The delegate's result replaces the candidate point before any geometry changes.
                newPoint = this.PointBoundingDelegate(newPoint, nullableElementBodySize.Value);


                UpdatePoint(newPoint);
            }
        }

        private void BoxAdorner_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;

                var element = sender as UIElement;
                element.ReleaseMouseCapture();

                Mouse.OverrideCursor = null;
            }
        }

        

        /// <summary>
        /// Applies the new handle point to the rectangle, rewrites all four corners, then notifies
        /// the group and the resize delegate; it runs on every mouse move of a drag, so the
        /// delegate hears each step, not only the final one.
        /// </summary>
        private void UpdatePoint(Point nextPoint) {
            var bounds = ((AdornedElement as Path).Data as PathGeometry);
            var figure = bounds.Figures[0];

            var startPoint = bounds.Figures[0].StartPoint;
            var endPoint = (figure.Segments[1] as LineSegment).Point;

            // TOP sets the start Y, BOTTOM the end Y, LEFT the start X and RIGHT the end X, so a
            // corner handle moves only its own two coordinates and the opposite corner stays put.
            if ((conerBoxAdornerEdge & ConerBoxAdornerEdge.TOP) == ConerBoxAdornerEdge.TOP)
            {
                startPoint.Y = nextPoint.Y;
            }

            if ((conerBoxAdornerEdge & ConerBoxAdornerEdge.BOTTOM) == ConerBoxAdornerEdge.BOTTOM)
            {
                endPoint.Y = nextPoint.Y;
            }

            if ((conerBoxAdornerEdge & ConerBoxAdornerEdge.LEFT) == ConerBoxAdornerEdge.LEFT)
            {
                startPoint.X = nextPoint.X;
            }


            if ((conerBoxAdornerEdge & ConerBoxAdornerEdge.RIGHT) == ConerBoxAdornerEdge.RIGHT)
            {
                endPoint.X = nextPoint.X;
            }

            // The center handle keeps width and height and recentres the body: start (0,0) and end
            // (40,20) moved to (50,50) become (30,40) and (70,60).
            if ((conerBoxAdornerEdge & ConerBoxAdornerEdge.CENTER) == ConerBoxAdornerEdge.CENTER)
            {
                Double width = endPoint.X - startPoint.X;
                Double height = endPoint.Y - startPoint.Y;

                startPoint.X = nextPoint.X - width / 2;
                endPoint.X = nextPoint.X + width / 2;

                startPoint.Y = nextPoint.Y - height / 2;
                endPoint.Y = nextPoint.Y + height / 2;
            }

            // Update edges
            bounds.Figures[0].StartPoint = startPoint;
            (figure.Segments[0] as LineSegment).Point = new Point(endPoint.X, startPoint.Y);
            (figure.Segments[1] as LineSegment).Point = endPoint;
            (figure.Segments[2] as LineSegment).Point = new Point(startPoint.X, endPoint.Y);

            // Update corners
            if (this.CornerBoxAdornerGroup != null)
            {
                // Sibling handles must redraw because the corners they sit on have just moved with
                // this one.
                this.CornerBoxAdornerGroup.SignalInvalidateVisual();
            }

            if (this.OnResizeCompleteDelegate != null)
            {
                // A Rect built from two points spans both whatever their order, so a corner
                // dragged past its opposite still yields a non-negative size.
                this.OnResizeCompleteDelegate(new Rect(startPoint, endPoint));
            }
        }

        /// <summary>
        /// Reads the corner from the current geometry on each render, so it is InvalidateVisual
        /// after a change that moves the drawn handle.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(TargetQuestionUIHelper.cornerRenderBrush, 1.5);
            var centerPen = new Pen(TargetQuestionUIHelper.cornerCenterRenderBrush, 1.5);

            var bounds = ((AdornedElement as Path).Data as PathGeometry);
            var figure = bounds.Figures[0];

            Point? renderCorner = null;
            Size? renderSize = null;
            var renderInCenter = false;

            if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.RIGHT)) == (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.RIGHT))
            {
                renderCorner = (figure.Segments[0] as LineSegment).Point;
            }
            else if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.RIGHT)) == (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.RIGHT))
            {
                renderCorner = (figure.Segments[1] as LineSegment).Point;
            }
            else if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.LEFT)) == (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.LEFT))
            {
                renderCorner = (figure.Segments[2] as LineSegment).Point;
            }
            else if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.LEFT)) == (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.LEFT))
            {
                renderCorner = figure.StartPoint;
            }
            else if ((conerBoxAdornerEdge & ConerBoxAdornerEdge.CENTER) == ConerBoxAdornerEdge.CENTER)
            {
                var startPoint = figure.StartPoint;
                var endPoint = (figure.Segments[1] as LineSegment).Point;
                renderCorner = new Point((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);
                // The center handle fills the rectangle's full body instead of drawing a small
                // square.
                renderSize = new Size(Math.Abs(endPoint.X - startPoint.X), Math.Abs(endPoint.Y - startPoint.Y));
                renderInCenter = true;
            }

            if (renderInCenter)
            {
                drawingContext.DrawRectangle(TargetQuestionUIHelper.cornerCenterRenderBrush, centerPen, new Rect(renderCorner.Value.X - renderSize.Value.Width / 2, renderCorner.Value.Y - renderSize.Value.Height / 2, renderSize.Value.Width, renderSize.Value.Height));
            }
            else
            {
                // A corner is a CORNER_RECT_SIZE square centered on its point: a corner at
                // (100,50) spans (95,45) to (105,55).
                drawingContext.DrawRectangle(TargetQuestionUIHelper.cornerRenderBrush, pen, new Rect(renderCorner.Value.X - CORNER_RECT_SIZE / 2, renderCorner.Value.Y - CORNER_RECT_SIZE / 2, CORNER_RECT_SIZE, CORNER_RECT_SIZE));
            }
        }
    }
}

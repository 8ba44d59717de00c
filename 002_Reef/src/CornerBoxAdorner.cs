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

        private ConerBoxAdornerEdge conerBoxAdornerEdge;
        private OnResizeCompleteDelegate OnResizeCompleteDelegate;
        private PointBoundingDelegate PointBoundingDelegate;

        private Boolean isDragging;
        private Point elementImageOffset;
        private Point elementCenterOffset;
        private Point elementBodyOffset;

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

                var cursorPos = sender as UIElement;
                this.elementImageOffset = e.GetPosition(cursorPos);
                this.elementCenterOffset = e.GetPosition(VisualTreeHelper.GetParent(cursorPos) as UIElement);

                var bounds = ((AdornedElement as Path).Data as PathGeometry);
                var figure = bounds.Figures[0];

                Point? elementImageBounds = null;
                if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.RIGHT)) == (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.RIGHT))
                {
                    elementImageBounds = (figure.Segments[0] as LineSegment).Point;
                }
                else if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.RIGHT)) == (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.RIGHT))
                {
                    elementImageBounds = (figure.Segments[1] as LineSegment).Point;
                }
                else if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.LEFT)) == (ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.LEFT))
                {
                    elementImageBounds = (figure.Segments[2] as LineSegment).Point;
                }
                else if ((conerBoxAdornerEdge & (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.LEFT)) == (ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.LEFT))
                {
                    elementImageBounds = figure.StartPoint;
                }
                else if ((conerBoxAdornerEdge & ConerBoxAdornerEdge.CENTER) == ConerBoxAdornerEdge.CENTER)
                {
                    var startPoint = figure.StartPoint;
                    var endPoint = (figure.Segments[1] as LineSegment).Point;
                    elementImageBounds = new Point((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

                    Mouse.OverrideCursor = Cursors.SizeAll;
                }

                this.elementBodyOffset = new Point(elementImageOffset.X - elementImageBounds.Value.X, elementImageOffset.Y - elementImageBounds.Value.Y);

                cursorPos.CaptureMouse();
            }
        }

        private void BoxAdorner_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                var cursorPos = sender as UIElement;
                var compositeElement = VisualTreeHelper.GetParent(cursorPos) as UIElement;
                var elementCursorPos = e.GetPosition(compositeElement);

                var changeX = elementCursorPos.X - this.elementCenterOffset.X;
                var changeY = elementCursorPos.Y - this.elementCenterOffset.Y;

                Point newPoint = new Point(this.elementImageOffset.X + changeX - this.elementBodyOffset.X, this.elementImageOffset.Y + changeY - this.elementBodyOffset.Y);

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

                newPoint = this.PointBoundingDelegate(newPoint, nullableElementBodySize.Value);


                UpdatePoint(newPoint);
            }
        }

        private void BoxAdorner_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;

                var cursorPos = sender as UIElement;
                cursorPos.ReleaseMouseCapture();

                Mouse.OverrideCursor = null;
            }
        }

        

        private void UpdatePoint(Point nextPoint) {
            var bounds = ((AdornedElement as Path).Data as PathGeometry);
            var figure = bounds.Figures[0];

            var startPoint = bounds.Figures[0].StartPoint;
            var endPoint = (figure.Segments[1] as LineSegment).Point;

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

            if ((conerBoxAdornerEdge & ConerBoxAdornerEdge.CENTER) == ConerBoxAdornerEdge.CENTER)
            {
                Double startPointOffset = endPoint.X - startPoint.X;
                Double endPointOffset = endPoint.Y - startPoint.Y;

                startPoint.X = nextPoint.X - startPointOffset / 2;
                endPoint.X = nextPoint.X + startPointOffset / 2;

                startPoint.Y = nextPoint.Y - endPointOffset / 2;
                endPoint.Y = nextPoint.Y + endPointOffset / 2;
            }

            // Update edges
            bounds.Figures[0].StartPoint = startPoint;
            (figure.Segments[0] as LineSegment).Point = new Point(endPoint.X, startPoint.Y);
            (figure.Segments[1] as LineSegment).Point = endPoint;
            (figure.Segments[2] as LineSegment).Point = new Point(startPoint.X, endPoint.Y);

            // Update corners
            if (this.CornerBoxAdornerGroup != null)
            {
                this.CornerBoxAdornerGroup.SignalInvalidateVisual();
            }

            if (this.OnResizeCompleteDelegate != null)
            {
                this.OnResizeCompleteDelegate(new Rect(startPoint, endPoint));
            }
        }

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
                renderSize = new Size(Math.Abs(endPoint.X - startPoint.X), Math.Abs(endPoint.Y - startPoint.Y));
                renderInCenter = true;
            }

            if (renderInCenter)
            {
                drawingContext.DrawRectangle(TargetQuestionUIHelper.cornerCenterRenderBrush, centerPen, new Rect(renderCorner.Value.X - renderSize.Value.Width / 2, renderCorner.Value.Y - renderSize.Value.Height / 2, renderSize.Value.Width, renderSize.Value.Height));
            }
            else
            {
                drawingContext.DrawRectangle(TargetQuestionUIHelper.cornerRenderBrush, pen, new Rect(renderCorner.Value.X - CORNER_RECT_SIZE / 2, renderCorner.Value.Y - CORNER_RECT_SIZE / 2, CORNER_RECT_SIZE, CORNER_RECT_SIZE));
            }
        }
    }
}

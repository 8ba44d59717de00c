/*
 * A Border that clips its child to its own rounded corners, so content does not draw over them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Reef.Controls
{
    public class ClippingBorder : Border
    {
        private RectangleGeometry clipRect = new RectangleGeometry();

        protected override void OnRender(DrawingContext dc)
        {
            if (Child != null)
            {
                double radius = Math.Max(0.0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
                clipRect.RadiusX = radius;
                clipRect.RadiusY = radius;
                clipRect.Rect = new Rect(Child.RenderSize);
                Child.Clip = clipRect;
            }
            base.OnRender(dc);
        }
    }
}

/*
 * Pluggable drawing for a GraphControl: renderers get each string-to-count dictionary before
 * updating, then draw and hit-test within the given width and height, and every call also passes
 * the control.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Reef.Graph
{
    public interface IGraphRenderer
    {
        void OnBeforeUpdateWithNewData(Dictionary<string, int> value, GraphControl graphControl);
        void OnDraw(DrawingContext drawingContext, double width, double height, double perc, GraphControl graphControl);
        void OnMouseMoved(Point mouseLocation, double width, double height, GraphControl graphControl);
        bool IsMouseInChart(Point mouseLocation, double width, double height, GraphControl graphControl);
    }
}

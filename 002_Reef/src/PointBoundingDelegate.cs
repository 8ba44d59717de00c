/*
 * Callback taking a point and size, returning a replacement Point value.
 */
using System.Windows;

namespace Reef
{
    public delegate Point PointBoundingDelegate(Point p, Size size);
}

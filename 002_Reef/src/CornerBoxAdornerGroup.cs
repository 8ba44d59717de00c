/*
 * Holds the handles belonging to one rectangle, so a drag on any of them can redraw them all.
 */
using System.Collections.Generic;

namespace Reef
{
    public class CornerBoxAdornerGroup
    {
        private List<CornerBoxAdorner> cornerBoxAdorners;
        public CornerBoxAdornerGroup(List<CornerBoxAdorner> cornerBoxAdorners)
        {
           this.cornerBoxAdorners = cornerBoxAdorners;
        }

        public void SignalInvalidateVisual()
        {
            // Invalidating each handle makes it rerender from the shared geometry.
            foreach (var cornerBoxAdorner in cornerBoxAdorners)
            {
                cornerBoxAdorner.InvalidateVisual();
            }
        }
    }
}

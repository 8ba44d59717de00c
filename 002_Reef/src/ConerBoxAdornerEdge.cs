/*
 * Flag set of box edges; combine them, e.g. TOP|LEFT = 0x05.
 */
namespace Reef
{
    [System.Flags]
    public enum ConerBoxAdornerEdge
    {
        NONE = 0x00,
        TOP = 0x01,
        BOTTOM = 0x02,
        LEFT = 0x04,
        RIGHT = 0x08,
        CENTER = 0x10
    }
}

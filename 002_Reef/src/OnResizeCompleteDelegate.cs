/*
 * Callback that receives the resulting Rect once a resize completes.
 */
using System.Windows;

namespace Reef
{
    public delegate void OnResizeCompleteDelegate(Rect r);
}

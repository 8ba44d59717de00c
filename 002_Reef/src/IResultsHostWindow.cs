/*
 * Host contract for results windows: each ResultsWindow registers with the host, which exposes
 * them as a list, and later unregisters itself.
 */
using xColor = System.Windows.Media.Color;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using System.Collections.Generic;

namespace Reef
{
    /// <summary>
    /// Used for the Results Window and the Projected Results Window to expose common properties to Controls
    /// The contorls (adapters to the window) use GetWindow to get the parent wrapping window and this interface
    /// </summary>
    public interface IResultsHostWindow
    {
        void RegisterResultWindow(ResultsWindow resultsWindow);

        List<ResultsWindow> ResultsWindows { get; }

        /// <summary>
        /// Removal passes a PastSessionDelta with the window, so the host receives it when
        /// unregistering.
        /// </summary>
        void UnregisterResultWindow(ResultsWindow resultsWindow, PastSessionDelta pastSessionDelta);

        void MyContext_LastQuestionDeleted();
    }
}

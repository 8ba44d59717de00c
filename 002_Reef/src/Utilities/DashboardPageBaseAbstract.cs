/*
 * Gives dashboard pages shared refresh and cleanup hooks: Refresh tells a SubModelBase data
 * context that its parent changed, and Cleanup drops the data context.
 */
using Reef.Gateway;
using System.Windows.Controls;

namespace Reef.Utilities
{
    /// <summary>
    /// Base class for "page" elements which get presented in the Dashboard window
    /// </summary>
    public abstract class DashboardPageBaseAbstract : Page, IDashboardPageBase
    {
        public virtual void onGatewayEvent(GatewayEventArgs eventArgs)
        {

        }

        public void FireMouseDown()
        {
            this.OnMouseDown(null);
        }

        public virtual void Refresh()
        {
            if (this.DataContext is SubModelBase)
            {
                ((SubModelBase)this.DataContext).OnParentModelChanged();
            }
        }

        /// <summary>
        /// Clearing the data context raises DataContextChanged, which the history page uses to
        /// unhook and dispose its model.
        /// </summary>
        public virtual void Cleanup()
        {
            this.DataContext = null;
        }
    }
}

/*
 * Contract for dashboard pages: firing mouse-down, refresh, cleanup, and receiving gateway events
 * as GatewayEventArgs.
 */
using Application = System.Windows.Forms.Application;
using Timer = System.Windows.Forms.Timer;
using Reef.Gateway;


namespace Reef.Utilities
{
    public interface IDashboardPageBase
    {
        void FireMouseDown();
        void Refresh();
        void Cleanup();
        void onGatewayEvent(GatewayEventArgs eventArgs);
    }
}

using System;
using System.Net.NetworkInformation;
using NETWORKLIST;

namespace Reef
{
    /// <summary>
    /// Raises NetworkErrorEvent when the machine loses its network connection, so that a socket can reconnect.
    /// Backed by System.Net.NetworkInformation.NetworkChange.
    /// </summary>
    public class InternetConnectivityListener : INetworkListManagerEvents
    {
        public event Action NetworkErrorEvent;

        public void AdviseNetworklistManager()
        {
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        public void UnAdviseNetworklistManager()
        {
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            ConnectivityChanged(e.IsAvailable ? NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET : NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED);
        }

        public void ConnectivityChanged(NLM_CONNECTIVITY newConnectivity)
        {
            if ((newConnectivity & (NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET | NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET)) == 0)
            {
                NetworkErrorEvent?.Invoke();
            }
        }
    }
}

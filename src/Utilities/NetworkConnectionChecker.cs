using System.Net.NetworkInformation;

namespace Torritix.SupportAssist.Client.Utilities
{
    public class NetworkConnectionChecker : INetworkConnectionChecker
    {
        /// <summary>
        /// Checks for an available network connection.
        /// </summary>
        /// <returns>True when any network interface is up.</returns>
        public bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}

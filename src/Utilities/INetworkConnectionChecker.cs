namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Tells whether a network is there to download over.
    /// </summary>
    public interface INetworkConnectionChecker
    {
        /// <summary>
        /// Checks for an available network connection.
        /// </summary>
        /// <returns>True when a network is available.</returns>
        bool IsNetworkAvailable();
    }
}

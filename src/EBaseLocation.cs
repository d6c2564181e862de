namespace Torritix.SupportAssist.Client.DownloadManager
{
    /// <summary>
    /// Provides default paths where file can be saved.
    /// </summary>
    public enum EBaseLocation
    {
        /// <summary>
        /// Temporary download location.
        /// </summary>
        Temp = 1,

        /// <summary>
        /// Download file to required path.
        /// </summary>
        ProgramData
    }
}

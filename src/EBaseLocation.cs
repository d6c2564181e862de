namespace Torritix.SupportAssist.Client.DownloadManager
{
    /// <summary>
    /// Providess default paths where file can be saved.
    /// </summary>
    public enum EBaseLocation
    {
        /// <summary>
        /// Temporary downaload location.
        /// </summary>
        Temp = 1,

        /// <summary>
        /// Downnload file to requred path.
        /// </summary>
        ProgramData
    }
}

namespace Torritix.SupportAssist.Client.DownloadManager
{
    /// <summary>
    /// Provides status of download.
    /// </summary>
    public enum EDownloadStatus
    {
        /// <summary>
        /// Indicates active download is in-progress.
        /// </summary>
        InProgress,

        /// <summary>
        /// Indicates download is cancelled.
        /// </summary>
        Cancelled,

        /// <summary>
        /// Indicates download is completed.
        /// </summary>
        Completed,

        /// <summary>
        /// Indicates download failed due to an error.
        /// </summary>
        Error
    }
}

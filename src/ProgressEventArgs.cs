/*
 * Carries download progress, byte counts, a message and a status to subscribers of the download
 * manager's progress and completion events.
 */
namespace Torritix.SupportAssist.Client.DownloadManager
{
    public sealed class ProgressEventArgs : EventArgs
    {
        public int ProgressPercentage { get; set; }

        public double BytesReceived { get; set; }

        public double TotalBytes { get; set; }

        public string Message { get; set; }

        public EDownloadStatus Status { get; set; }
    }
}

using System.Net;

namespace Torritix.SupportAssist.Client.DownloadManager
{
    /// <summary>
    /// Both DownLoad overloads report through the two events; callers subscribe before starting a
    /// download.
    /// </summary>
    public interface IDownloadManager
    {
        /// <summary>
        /// Provides callback on change in download progress.
        /// </summary>
        event EventHandler<ProgressEventArgs> OnProgressChange;

        /// <summary>
        /// Provides callback on completion of download.
        /// </summary>
        event EventHandler<ProgressEventArgs> DownloadCompleted;

        /// <summary>
        /// Downloads a file from an URL.
        /// </summary>
        /// <param name="url">The download URL.</param>
        /// <param name="baseLocation">Directory the output file should save in, i.e. Temp or ProgramData.</param>
        /// <param name="outputFile">Output file name, ex: test.zip This should not contain any folder or drive mentions in the file name path</param>
        /// <param name="proxy">Download file via Proxy information.</param>
        /// <param name="canResume">Allow resumable download.</param>
        /// <param name="certificateSubjectList">List of allowed certificate sign subject names.</param>
        void DownLoad(string url, EBaseLocation baseLocation, string outputFile, IWebProxy proxy, bool canResume = false, List<string> certificateSubjectList = null);

        /// <summary>
        /// Downloads a file from an URL.
        /// </summary>
        /// <param name="url">The download URL.</param>
        /// <param name="destinationFilePath">Output file path is filepath along with Filename</param>
        /// <param name="proxy">Download file via Proxy information.</param>
        /// <param name="canResume">Allow resumable download.</param>
        void DownLoad(string url, string destinationFilePath, IWebProxy proxy, bool canResume = false, List<string> certificateSubjectList = null);

        /// <summary>
        /// Cancels an active download.
        /// </summary>
        void CancelDownload();
    }
}

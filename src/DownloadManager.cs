/*
 * Downloads a URL to a file on a background task and reports progress and a single result through
 * events, raised from `Complete` for the end. A public `DownLoad` overload either validates a bare
 * file name and builds a folder, or takes a full path; both lead to `DownloadAsync`.
 * `DownloadAsync` sends a HEAD request for size and range support, then either resumes a chunk
 * restored from a `.partial` file beside the destination or starts a fresh chunk in its own temp
 * folder. It then streams a GET into the chunk and moves the chunk to the destination. On cancel
 * or error, `SaveOrDiscard` either keeps the chunk as a `.partial` file or deletes its folder.
 */
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using System.IO;
using System.Net;
using System.Net.Http.Headers;

namespace Torritix.SupportAssist.Client.DownloadManager
{
    public class DownloadManager : IDownloadManager
    {
        private static readonly ILogger logger = LogManager.GetLogger(typeof(DownloadManager));
        private readonly IHttpClientFactoryExtn _httpClientFactory;
        private readonly IPartialFileManager _partialFileManager;
        private readonly INetworkConnectionChecker _networkConnectionChecker;
        private readonly ICertificateUtility _certificateUtility;
        private readonly IProjectTypeHelper _projectTypeHelper;
        /// <summary>
        /// Replaced on every `DownLoad` call that passes the network check, so `CancelDownload`
        /// reaches only the most recent download.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public DownloadManager(IHttpClientFactoryExtn httpClientFactory, IPartialFileManager partialFileManager, INetworkConnectionChecker networkConnectionChecker, ICertificateUtility certificateUtility, IProjectTypeHelper projectTypeHelper)
        {
            _httpClientFactory = httpClientFactory;
            _partialFileManager = partialFileManager;
            _networkConnectionChecker = networkConnectionChecker;
            _certificateUtility = certificateUtility;
            _projectTypeHelper = projectTypeHelper;
        }

        /// <summary>
        /// Raised as bytes arrive.
        /// </summary>
        public event EventHandler<ProgressEventArgs> OnProgressChange;

        /// <summary>
        /// Raised once when the download ends.
        /// </summary>
        public event EventHandler<ProgressEventArgs> DownloadCompleted;

        /// <summary>
        /// Downloads a file into the Temp or ProgramData folder on a background task.
        /// </summary>
        public void DownLoad(string url, EBaseLocation baseLocation, string outputFile, IWebProxy proxy, bool canResume = false, List<string> certificateSubjectList = null)
        {
            // A name with any folder part fails here, e.g. "sub/x.bin" gives "x.bin", which
            // differs from the input; the error event is raised on the caller's thread before
            // `DownLoad` returns, so handlers must be attached first.
            if (string.IsNullOrEmpty(outputFile) || Path.GetFileName(outputFile) != outputFile)
            {
                Complete(EDownloadStatus.Error, $"Output file must be a file name without a folder: {outputFile}", 0, 0);
                return;
            }
            string folder;
            try
            {
                // ProgramData downloads go to CommonApplicationData/Torritix/<project type>;
                // `CreateDirectory` does nothing when the folder already exists.
                folder = baseLocation == EBaseLocation.Temp
                    ? Path.GetTempPath()
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", _projectTypeHelper.FetchProjectType());
                Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                Complete(EDownloadStatus.Error, ex.Message, 0, 0);
                return;
            }
            DownLoad(url, Path.Combine(folder, outputFile), proxy, canResume, certificateSubjectList);
        }

        /// <summary>
        /// Downloads a file to the given path on a background task.
        /// </summary>
        public void DownLoad(string url, string destinationFilePath, IWebProxy proxy, bool canResume = false, List<string> certificateSubjectList = null)
        {
            // Checked before a token exists, so a failure here completes synchronously and no
            // background task starts.
            if (!_networkConnectionChecker.IsNetworkAvailable())
            {
                Complete(EDownloadStatus.Error, "No network connection is available.", 0, 0);
                return;
            }
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;
            // Nothing awaits this task; its outcome reaches callers only through
            // `DownloadCompleted`, and `DownloadAsync` catches its own exceptions.
            Task.Run(() => DownloadAsync(url, destinationFilePath, proxy, canResume, certificateSubjectList, token));
        }

        /// <summary>
        /// Cancels the active download.
        /// </summary>
        public void CancelDownload()
        {
            _cancellationTokenSource?.Cancel();
        }

        private async Task DownloadAsync(string url, string destinationFilePath, IWebProxy proxy, bool canResume, List<string> certificateSubjectList, CancellationToken token)
        {
            string fileName = Path.GetFileName(destinationFilePath);
            string destinationFolder = Path.GetDirectoryName(Path.GetFullPath(destinationFilePath));
            // Declared outside the try so the catch blocks can save or discard whatever chunk was
            // written.
            PartialMetadata metadata = null;
            long received = 0;
            try
            {
                HttpClient client = _httpClientFactory.CreateClient(proxy);
                using (HttpResponseMessage head = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url), token))
                {
                    head.EnsureSuccessStatusCode();
                    // With no Content-Length the size is 0, and every progress event then reports
                    // 0 percent.
                    long totalSize = head.Content.Headers.ContentLength ?? 0;
                    // The partial file manager receives the URL and HEAD size with the path of the
                    // `.partial` file beside the destination; a null result or a missing chunk
                    // starts a fresh download.
                    metadata = canResume ? _partialFileManager.ExtractPartialFile(fileName, url, totalSize, Path.Combine(destinationFolder, fileName + ".partial")) : null;
                    if (metadata != null && File.Exists(metadata.ChunkLocation))
                    {
                        // The resume offset is the chunk's real length on disk, not the stored
                        // `CurrentSize`; e.g. a 120,000-byte chunk leads to a "bytes=120000-"
                        // range.
                        received = new FileInfo(metadata.ChunkLocation).Length;
                        logger.Info($"Resuming {fileName} from {received} bytes.");
                    }
                    else
                    {
                        // A fresh chunk lives in its own GUID-named temp folder, so
                        // `DeleteChunkFolder` can remove the folder whole.
                        metadata = new PartialMetadata
                        {
                            Url = url,
                            FileName = fileName,
                            TotalSize = totalSize,
                            ChunkLocation = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), fileName)
                        };
                    }
                    // Set from the current HEAD response each time, replacing any restored value;
                    // `SaveOrDiscard` later relies on it.
                    metadata.SupportsResume = head.Headers.AcceptRanges.Contains("bytes") ? ResumeSupport.Supported : ResumeSupport.NotSupported;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(metadata.ChunkLocation));

                HttpRequestMessage request = new(HttpMethod.Get, url);
                // An open-ended range is sent only when bytes are already on disk.
                if (received > 0)
                {
                    request.Headers.Range = new RangeHeaderValue(received, null);
                }
                // `ResponseHeadersRead` lets the body stream through the loop below instead of
                // being buffered, and the token can stop it mid-read.
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    response.EnsureSuccessStatusCode();
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        // The server sent the whole file, so the download starts over.
                        received = 0;
                    }
                    using Stream source = await response.Content.ReadAsStreamAsync(token);
                    using FileStream chunk = new(metadata.ChunkLocation, received > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write);
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = await source.ReadAsync(buffer, token)) > 0)
                    {
                        await chunk.WriteAsync(buffer.AsMemory(0, read));
                        received += read;
                        // `received` includes any resumed offset, so the percentage is measured
                        // against the full HEAD size; these events run on the background thread.
                        OnProgressChange?.Invoke(this, CreateProgress(EDownloadStatus.InProgress, null, received, metadata.TotalSize));
                    }
                }

                // Overwrites an existing destination; the chunk folder is emptied by the move and
                // then removed.
                File.Move(metadata.ChunkLocation, destinationFilePath, true);
                DeleteChunkFolder(metadata);
                // A null or empty signer list skips the check; a rejected file has already been
                // moved, so it is deleted from the destination.
                if (certificateSubjectList?.Count > 0 && !_certificateUtility.ValidateFileCertificate(destinationFilePath, certificateSubjectList))
                {
                    File.Delete(destinationFilePath);
                    Complete(EDownloadStatus.Error, $"{fileName} is not signed by an allowed signer.", received, metadata.TotalSize);
                    return;
                }
                Complete(EDownloadStatus.Completed, $"Downloaded {fileName}.", received, metadata.TotalSize);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Only a cancel of this download's token counts as Cancelled; other
                // `OperationCanceledException`s, such as an `HttpClient` timeout, fall to the
                // general catch below as an Error.
                SaveOrDiscard(metadata, destinationFolder, canResume, received, true);
                // `metadata` is still null when the cancel lands during the HEAD request.
                Complete(EDownloadStatus.Cancelled, $"Download of {fileName} cancelled.", received, metadata?.TotalSize ?? 0);
            }
            catch (Exception ex)
            {
                logger.Error($"Download of {url} failed: {ex.Message}");
                // After an error the chunk is kept only if some bytes arrived (`cancelled` is
                // false).
                SaveOrDiscard(metadata, destinationFolder, canResume, received, false);
                Complete(EDownloadStatus.Error, ex.Message, received, metadata?.TotalSize ?? 0);
            }
        }

        /// <summary>
        /// Saves the chunk as a .partial file beside the destination when the download can resume,
        /// else deletes the chunk folder.
        /// </summary>
        private void SaveOrDiscard(PartialMetadata metadata, string destinationFolder, bool canResume, long received, bool cancelled)
        {
            // Null means the failure came before the HEAD response was handled, so no chunk exists
            // yet.
            if (metadata == null)
            {
                return;
            }
            metadata.CurrentSize = received;
            // The chunk is saved only when the caller allows resume, the server advertised byte
            // ranges, and the download was cancelled or got some bytes. A false return from
            // `CreatePartialFile` also deletes the chunk. E.g. an error after 0 bytes discards it,
            // but a cancel after 0 bytes saves it.
            if (!(canResume && metadata.SupportsResume == ResumeSupport.Supported && (cancelled || received > 0)
                && _partialFileManager.CreatePartialFile(metadata, destinationFolder)))
            {
                DeleteChunkFolder(metadata);
            }
        }

        /// <summary>
        /// Deletes the chunk's whole parent folder recursively; for a fresh chunk that folder is
        /// its own GUID folder.
        /// </summary>
        private static void DeleteChunkFolder(PartialMetadata metadata)
        {
            string chunkFolder = Path.GetDirectoryName(metadata.ChunkLocation);
            if (Directory.Exists(chunkFolder))
            {
                Directory.Delete(chunkFolder, true);
            }
        }

        /// <summary>
        /// The only place `DownloadCompleted` is raised; it runs on the caller's thread for early
        /// failures and on the background task otherwise.
        /// </summary>
        private void Complete(EDownloadStatus status, string message, long received, long totalSize)
        {
            logger.Info(message);
            DownloadCompleted?.Invoke(this, CreateProgress(status, message, received, totalSize));
        }

        /// <summary>
        /// The percentage is `received * 100 / totalSize`, truncated; e.g. 150,000 of 300,000 bytes
        /// gives 50, and a size of 0 gives 0.
        /// </summary>
        private static ProgressEventArgs CreateProgress(EDownloadStatus status, string message, long received, long totalSize)
        {
            return new ProgressEventArgs
            {
                Status = status,
                Message = message,
                BytesReceived = received,
                TotalBytes = totalSize,
                ProgressPercentage = totalSize > 0 ? (int)(received * 100 / totalSize) : 0
            };
        }
    }
}

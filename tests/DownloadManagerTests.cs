/*
 * Exercises the download manager end to end against an in-process `TestServer` serving a fixed
 * byte array, over a temp folder removed in `Dispose`. Each test resolves a manager through
 * dependency injection as a host would and awaits its single `DownloadCompleted` event as a task
 * with a timeout. The tests cover the plain path and Temp-folder overloads, cancel and resume,
 * proxies, signer checks and a missing file.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using Xunit;

namespace Torritix.SupportAssist.Client.DownloadManager.Tests
{
    public class DownloadManagerTests : IDisposable
    {
        /// <summary>
        /// The repeating byte pattern lets a misplaced resume offset change the file. 300,000 bytes
        /// needs at least four 81,920-byte reads, so several progress events occur.
        /// </summary>
        private readonly byte[] _content = Enumerable.Range(0, 300_000).Select(i => (byte)(i * 7)).ToArray();
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly TestServer _server;
        private readonly IDownloadManager _manager;
        /// <summary>
        /// Belongs only to `_manager`; a second download in one test needs a new manager, because
        /// `TrySetResult` ignores any later result.
        /// </summary>
        private readonly Task<ProgressEventArgs> _completed;
        /// <summary>
        /// Locked because progress events arrive on the download's background task.
        /// </summary>
        private readonly List<ProgressEventArgs> _progress = new();

        public DownloadManagerTests()
        {
            _server = new TestServer(_content);
            _manager = NewManager(out _completed);
            _manager.OnProgressChange += (sender, e) => { lock (_progress) _progress.Add(e); };
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A manager as a host resolves it, and its DownloadCompleted event as a task.
        /// </summary>
        private static IDownloadManager NewManager(out Task<ProgressEventArgs> completed)
        {
            IDownloadManager manager = new ServiceCollection().AddDownloadManager().BuildServiceProvider().GetRequiredService<IDownloadManager>();
            TaskCompletionSource<ProgressEventArgs> source = new();
            manager.DownloadCompleted += (sender, e) => source.TrySetResult(e);
            // A download that never completes fails the test after 30 seconds instead of hanging
            // it.
            completed = source.Task.WaitAsync(TimeSpan.FromSeconds(30));
            return manager;
        }

        [Fact]
        public async Task DownloadsToPathWithProgress()
        {
            string destination = Path.Combine(_folder, "file.bin");
            _manager.DownLoad(_server.Url("file.bin"), destination, null);

            Assert.Equal(EDownloadStatus.Completed, (await _completed).Status);
            Assert.Equal(_content, File.ReadAllBytes(destination));
            // 100 percent is reached only when the bytes received equal the HEAD size.
            Assert.Contains(_progress, p => p.Status == EDownloadStatus.InProgress && p.ProgressPercentage == 100 && p.TotalBytes == _content.Length);
        }

        [Fact]
        public async Task TempBaseLocationTakesBareFileNameOnly()
        {
            // A unique name, because the Temp location is the machine's shared temp folder.
            string name = $"dm-test-{Guid.NewGuid():N}.bin";
            _manager.DownLoad(_server.Url(name), EBaseLocation.Temp, name, null);
            Assert.Equal(EDownloadStatus.Completed, (await _completed).Status);
            Assert.Equal(_content, File.ReadAllBytes(Path.Combine(Path.GetTempPath(), name)));
            File.Delete(Path.Combine(Path.GetTempPath(), name));

            IDownloadManager manager = NewManager(out Task<ProgressEventArgs> error);
            // The name has a folder part, so this overload rejects it with an Error before any
            // request is sent.
            manager.DownLoad(_server.Url(name), EBaseLocation.Temp, Path.Combine("sub", name), null);
            Assert.Equal(EDownloadStatus.Error, (await error).Status);
        }

        [Fact]
        public async Task CancelledDownloadResumesWithRange()
        {
            string destination = Path.Combine(_folder, "file.bin");
            _server.DelayMilliseconds = 20;
            // Cancelling from the first progress event stops the download after some bytes are
            // written. The resume run below therefore must send a nonzero range.
            _manager.OnProgressChange += (sender, e) => _manager.CancelDownload();
            _manager.DownLoad(_server.Url("file.bin"), destination, null, true);
            Assert.Equal(EDownloadStatus.Cancelled, (await _completed).Status);
            Assert.True(File.Exists(destination + ".partial"));
            Assert.False(File.Exists(destination));

            _server.DelayMilliseconds = 0;
            // A new manager is needed because the first one's completion task has already
            // finished.
            IDownloadManager manager = NewManager(out Task<ProgressEventArgs> completed);
            manager.DownLoad(_server.Url("file.bin"), destination, null, true);

            Assert.Equal(EDownloadStatus.Completed, (await completed).Status);
            // Only the resumed request carried a Range header, and it starts after byte 0.
            Assert.Matches(@"^bytes=[1-9]\d*-$", Assert.Single(_server.RangeHeaders));
            Assert.Equal(_content, File.ReadAllBytes(destination));
            Assert.False(File.Exists(destination + ".partial"));
        }

        [Fact]
        public async Task DownloadsThroughProxy()
        {
            string destination = Path.Combine(_folder, "file.bin");
            // The target URL points at a port from `FreePort`, and the test expects the content to
            // arrive by way of the test server given as proxy.
            string url = $"http://127.0.0.1:{TestServer.FreePort()}/file.bin";
            _manager.DownLoad(url, destination, new WebProxy(_server.Url("")));

            Assert.Equal(EDownloadStatus.Completed, (await _completed).Status);
            Assert.Equal(_content, File.ReadAllBytes(destination));
        }

        [Fact]
        public async Task LegacyFactoryGoesDirectWithNullProxy()
        {
            // `DefaultProxy` is process-wide, so it is saved here and restored in the finally
            // block for other tests.
            IWebProxy systemProxy = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new WebProxy(_server.Url(""));
            try
            {
                HttpClient client = new LegacyHttpClientFactory().CreateClient(null);
                // Expecting a failure shows a null proxy bypassed the default proxy, which would
                // have reached the test server.
                await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync($"http://127.0.0.1:{TestServer.FreePort()}/file.bin"));
            }
            finally
            {
                HttpClient.DefaultProxy = systemProxy;
            }
        }

        /// <summary>
        /// The first case differs in letter case from ordinary signer names and still completes,
        /// relying on the case-insensitive signer comparison.
        /// </summary>
        [Theory]
        [InlineData("torritix test signer", EDownloadStatus.Completed)]
        [InlineData("Another Signer", EDownloadStatus.Error)]
        public async Task ChecksSignerOfDownloadedFile(string signer, EDownloadStatus status)
        {
            using TestServer server = new(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "signed.dll")));
            string destination = Path.Combine(_folder, "signed.dll");
            _manager.DownLoad(server.Url("signed.dll"), destination, null, false, new List<string> { signer });

            Assert.Equal(status, (await _completed).Status);
            // A rejected signer leaves no file, because the download manager deletes it after the
            // check.
            Assert.Equal(status == EDownloadStatus.Completed, File.Exists(destination));
        }

        [Fact]
        public async Task MissingFileGivesError()
        {
            string destination = Path.Combine(_folder, "missing");
            // The test expects the server to fail the request, so the HEAD check raises an Error
            // and nothing is written.
            _manager.DownLoad(_server.Url("missing"), destination, null);

            Assert.Equal(EDownloadStatus.Error, (await _completed).Status);
            Assert.False(File.Exists(destination));
        }
    }
}

/*
 * Round-trips download metadata through the partial file manager in a real temp folder. A helper
 * writes an 11-byte chunk and saves it as a `.partial` file. The tests then check what extraction
 * restores, when it refuses, and that the `.partial` file is removed either way.
 */
using Xunit;

namespace Torritix.SupportAssist.Client.DownloadManager.Tests
{
    public class PartialFileManagerTests : IDisposable
    {
        private const string Url = "http://example.test/Files/Setup.exe";
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly PartialFileManager _manager = new();

        public void Dispose() => Directory.Delete(_folder, true);

        private string CreatePartial()
        {
            // "first bytes" is 11 bytes long, matching `CurrentSize` = 11 below.
            string chunkLocation = Path.Combine(_folder, "chunk", "setup.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(chunkLocation));
            File.WriteAllText(chunkLocation, "first bytes");
            PartialMetadata metadata = new() { Url = Url, FileName = "setup.exe", TotalSize = 100, CurrentSize = 11, ChunkLocation = chunkLocation, SupportsResume = ResumeSupport.Supported };
            Assert.True(_manager.CreatePartialFile(metadata, Path.Combine(_folder, "download")));
            // Creating the partial file consumes the chunk's folder.
            Assert.False(Directory.Exists(Path.GetDirectoryName(chunkLocation)));
            return Path.Combine(_folder, "download", "setup.exe.partial");
        }

        [Fact]
        public void ExtractRestoresChunkAndMetadata()
        {
            string partialFile = CreatePartial();

            // The upper-cased URL still matches, so URLs are compared without regard to case.
            PartialMetadata metadata = _manager.ExtractPartialFile("setup.exe", Url.ToUpperInvariant(), 100, partialFile);

            Assert.Equal(11, metadata.CurrentSize);
            Assert.Equal(ResumeSupport.Supported, metadata.SupportsResume);
            Assert.Equal("first bytes", File.ReadAllText(metadata.ChunkLocation));
            Assert.False(File.Exists(partialFile));

            // The restored chunk still holds 11 bytes, so getting 5 back shows `CurrentSize` comes
            // from stored metadata, not from the chunk's length.
            metadata.CurrentSize = 5;
            Assert.True(_manager.CreatePartialFile(metadata, Path.Combine(_folder, "download")));
            Assert.Equal(5, _manager.ExtractPartialFile("setup.exe", Url, 100, partialFile)?.CurrentSize);
        }

        [Theory]
        [InlineData("http://example.test/Files/Other.exe", 100)]
        [InlineData(Url, 101)]
        public void ExtractRefusesOtherUrlOrSize(string url, long size)
        {
            string partialFile = CreatePartial();

            // A different URL or a size off by one byte both return null, and the `.partial` file
            // is deleted anyway.
            Assert.Null(_manager.ExtractPartialFile("setup.exe", url, size, partialFile));
            Assert.False(File.Exists(partialFile));
        }
    }
}

using Torritix.SupportAssist.Client.Logger;
using System.IO;
using System.IO.Compression;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Zip archive helpers.
    /// </summary>
    public static class ZipUtility
    {
        private static readonly ILogger logger = LogManager.GetLogger(typeof(ZipUtility));

        /// <summary>
        /// Compresses the files of a directory into a new zip file; throws on failure.
        /// </summary>
        /// <param name="sourceDirectory">Directory to compress.</param>
        /// <param name="zipFilePath">Zip file to create.</param>
        public static void CompressDirectory(string sourceDirectory, string zipFilePath)
        {
            ZipFile.CreateFromDirectory(sourceDirectory, zipFilePath);
        }

        /// <summary>
        /// Reads one entry of a zip file as text.
        /// </summary>
        /// <param name="zipFilePath">Zip file to read.</param>
        /// <param name="entryName">Name of the entry.</param>
        /// <returns>The entry's text, empty when there is no such entry.</returns>
        public static string ExtractFileContentFromZip(string zipFilePath, string entryName)
        {
            using ZipArchive archive = ZipFile.OpenRead(zipFilePath);
            ZipArchiveEntry entry = archive.GetEntry(entryName);
            if (entry == null)
            {
                return string.Empty;
            }
            using StreamReader reader = new(entry.Open());
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Extracts a zip file into a directory, overwriting the files there.
        /// </summary>
        /// <param name="zipFilePath">Zip file to extract.</param>
        /// <param name="destinationDirectory">Directory to extract into.</param>
        /// <returns>True when extracted.</returns>
        public static bool ExtractToDirectory(string zipFilePath, string destinationDirectory)
        {
            try
            {
                ZipFile.ExtractToDirectory(zipFilePath, destinationDirectory, true);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error($"Failed to extract {zipFilePath}: {ex.Message}");
                return false;
            }
        }
    }
}

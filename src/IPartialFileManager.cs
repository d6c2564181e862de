using System.IO;

namespace Torritix.SupportAssist.Client.DownloadManager
{
    /// <summary>
    /// Create and extract form a pair: metadata saved on create is checked against the live URL and
    /// size on extract.
    /// </summary>
    public interface IPartialFileManager
    {
        /// <summary>
        /// Generate the .partial file that has Metadata along with the file name specified
        /// inside the download location.
        /// </summary>
        /// <param name="metadata">Metadata which needs to be serialized under the partial file.</param>
        /// <param name="downloadLocation">Path where the file needs to be downloaded.</param>
        /// <returns>True if file generated successfully.</returns>
        bool CreatePartialFile(PartialMetadata metadata, string downloadLocation);

        /// <summary>
        /// Decompress the given partial file inside the download location.
        /// If some error is found in decompressing the file or any data is found to be invalid,
        /// It will delete the .partial file.
        /// </summary>
        /// <param name="fileName">Name of the file to be deserialized.</param>
        /// <param name="url">Actual Download url of the file, this must match the url set in Metadata.</param>
        /// <param name="contentLength">Actual Content size retrieved through webresponse.</param>
        /// <param name="partialFileLocation">Actual .partial location. This file will get deleted after decompressing</param>
        /// <returns>Metadata information.</returns>
        PartialMetadata ExtractPartialFile(string fileName, string url, long contentLength, string partialFileLocation);
    }
}

/*
 * Saves and restores resumable downloads by packing a chunk folder plus an XML metadata file into
 * a .partial archive and unpacking it later. CreatePartialFile writes the metadata next to the
 * chunks, compresses that folder into the download location and removes the folder.
 * ExtractPartialFile reads the metadata back out of the archive, checks that URL and total size
 * still match the server response, and restores the chunks into the folder holding ChunkLocation.
 * Both methods log failures and signal them by return value instead of throwing, and extraction
 * deletes the archive whether or not it succeeds.
 */
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities;
using System.IO;
using System.Text;

namespace Torritix.SupportAssist.Client.DownloadManager
{
    public class PartialFileManager : IPartialFileManager
    {
        private static readonly ILogger logger = LogManager.GetLogger(typeof(PartialFileManager));

        /// <summary>
        /// Returns false on any exception, including a null metadata argument.
        /// </summary>
        public bool CreatePartialFile(PartialMetadata metadata, string downloadLocation)
        {
            bool status = false;
            try
            {
                logger.Info($"Generating partial file of {metadata.FileName}.");
                string xmlMetaData = metadata.ToSerializedXml();

                if (!Directory.Exists(downloadLocation))
                {
                    Directory.CreateDirectory(downloadLocation);
                }
                // The metadata file is written into the chunk folder, the parent of ChunkLocation,
                // so it is packed into the archive together with the chunks.
                string chunkFolder = Path.GetDirectoryName(metadata.ChunkLocation);

                // Create truncates an older metadata file restored by a resume, so no stale bytes
                // follow the new XML.
                using (FileStream fs = new(Path.Combine(chunkFolder, Path.GetFileNameWithoutExtension(metadata.FileName) + ".metadata"), FileMode.Create, FileAccess.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(xmlMetaData);
                    fs.Write(data, 0, data.Length);
                    fs.Close();
                }

                // Example: FileName "setup.exe" gives "setup.exe.partial" in downloadLocation,
                // while the metadata inside it is named "setup.metadata".
                string partialFile = Path.Combine(downloadLocation, Path.GetFileName(metadata.FileName) + ".partial");
                if (File.Exists(partialFile))
                {
                    File.Delete(partialFile);
                }
                ZipUtility.CompressDirectory(chunkFolder, partialFile);
                // The chunk folder is removed only after compression returns, since an exception
                // in CompressDirectory skips this line and keeps the chunks.
                Directory.Delete(chunkFolder, true);
                logger.Info("Partial file generated");
                status = true;
            }
            catch (Exception ex)
            {
                logger.Error("Failed to generate partial file: " + ex.Message);
            }
            return status;
        }

        public PartialMetadata ExtractPartialFile(string fileName, string url, long contentLength, string partialFileLocation)
        {
            try
            {
                if (!File.Exists(partialFileLocation))
                {
                    logger.Info($"Partial File is not available. File Name: {fileName}");
                    return null;
                }

                logger.Info($"Extracting the .partial file and validating the metadata info: {fileName}");
                // Two extensions are stripped to match CreatePartialFile's naming:
                // "setup.exe.partial" becomes "setup.exe", then "setup", giving "setup.metadata".
                var metaDataFileName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(partialFileLocation)) + ".metadata";

                var metadataXml = ZipUtility.ExtractFileContentFromZip(partialFileLocation, metaDataFileName);

                if (!metadataXml.TryXmlDeserialize(out PartialMetadata metaData))
                {
                    logger.Error($"Error While Deserializing the MetaData for File Name: {fileName}");
                    return null;
                }

                // URL comparison ignores case; a URL or TotalSize mismatch means the saved chunks
                // belong to another file, so null is returned and the finally block discards the
                // archive.
                if (!string.Equals(metaData.Url, url, StringComparison.OrdinalIgnoreCase))
                {
                    logger.Error($"Partial File URL mismatch. File Name: {fileName}");
                    return null;
                }

                if (metaData.TotalSize != contentLength)
                {
                    logger.Error($"Partial File Content length mismatch. File Name: {fileName}");
                    return null;
                }

                // Chunks are restored into the parent folder of ChunkLocation, the same folder
                // CreatePartialFile compressed.
                if (!ZipUtility.ExtractToDirectory(partialFileLocation, Path.GetDirectoryName(metaData.ChunkLocation)))
                {
                    logger.Error($"Partial file extraction error. File Name: {fileName}");
                    return null;
                }

                logger.Info($"Successfully extracted the .partial file. File Name: {fileName}");
                return metaData;
            }
            catch (Exception exception)
            {
                logger.Error($"An error occurred while extracting the .partial file: {fileName}. Error:{exception.Message}");
            }
            finally
            {
                // Runs on success and failure alike, so the archive is removed after any
                // extraction attempt; a failed delete is only logged.
                if (File.Exists(partialFileLocation))
                {
                    try
                    {
                        File.Delete(partialFileLocation);
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Failed to delete partial file : {partialFileLocation}. Error: {ex.Message}");
                    }
                }
            }
            // Reached only when an exception was caught.
            return null;
        }
    }
}

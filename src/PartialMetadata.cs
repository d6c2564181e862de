using System.Xml.Serialization;

namespace Torritix.SupportAssist.Client.DownloadManager
{
    /// <summary>
    /// Defines the limited metadata of file for resume support.
    /// </summary>
    [XmlRoot("M")]
    public class PartialMetadata
    {
        /// <summary>
        /// Gets or sets the URL of the file.
        /// </summary>
        [XmlAttribute("U")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the FileName of the file.
        /// </summary>
        [XmlAttribute("I")]
        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the total file size.
        /// </summary>
        [XmlAttribute("T")]
        public long TotalSize { get; set; }

        /// <summary>
        /// Gets or sets the current file size.
        /// </summary>
        [XmlAttribute("C")]
        public long CurrentSize { get; set; }

        /// <summary>
        /// Gets or sets the chunk location where existing download is saved.
        /// </summary>
        [XmlAttribute("L")]
        public string ChunkLocation { get; set; }

        /// <summary>
        /// Gets or sets the value to check whether file resume is supported or not.
        /// </summary>
        [XmlAttribute("R")]
        public ResumeSupport SupportsResume { get; set; }
    }

    /// <summary>
    /// Provides possible values of resume support on the server for a file.
    /// </summary>
    public enum ResumeSupport
    {
        /// <summary>
        /// Indicates initial value before checking resume support.
        /// </summary>
        Unknown,

        /// <summary>
        /// Indicates resume support for file.
        /// </summary>
        Supported,

        /// <summary>
        /// Indicates no resume support for a file.
        /// </summary>
        NotSupported
    }
}

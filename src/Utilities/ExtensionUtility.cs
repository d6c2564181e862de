using System.IO;
using System.Xml.Serialization;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// XML serialization helpers and the machine's service tag.
    /// </summary>
    public static class ExtensionUtility
    {
        /// <summary>
        /// DMI file that holds the BIOS serial number, the machine's service tag.
        /// </summary>
        public static string ServiceTagFilePath = "/sys/class/dmi/id/product_serial";

        /// <summary>
        /// Serializes the value to XML with XmlSerializer.
        /// </summary>
        /// <param name="value">Value to serialize.</param>
        /// <returns>The XML text.</returns>
        public static string ToSerializedXml<T>(this T value)
        {
            using StringWriter writer = new();
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        /// <summary>
        /// Deserializes XML text made by <see cref="ToSerializedXml{T}"/>.
        /// </summary>
        /// <param name="xml">The XML text.</param>
        /// <param name="value">The value read, or default on failure.</param>
        /// <returns>True when the text was read.</returns>
        public static bool TryXmlDeserialize<T>(this string xml, out T value)
        {
            try
            {
                using StringReader reader = new(xml);
                value = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                return true;
            }
            catch
            {
                value = default;
                return false;
            }
        }

        /// <summary>
        /// Reads the machine's service tag.
        /// </summary>
        /// <returns>The trimmed service tag, empty when it cannot be read.</returns>
        public static string GetServiceTag()
        {
            try
            {
                return File.ReadAllText(ServiceTagFilePath).Trim();
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}

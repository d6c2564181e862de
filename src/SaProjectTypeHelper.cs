/*
 * Supplies the project type from ProjectDetails and an install identifier derived from the
 * machine's service tag.
 */
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.DownloadManager
{
    public class SaProjectTypeHelper : IProjectTypeHelper
    {
        private static readonly ILogger logger = LogManager.GetLogger(typeof(SaProjectTypeHelper));
        public string FetchProjectType()
        {
            return ProjectDetails.FetchProjectType();
        }

        /// <summary>
        /// Returns an empty string when the service tag is null or empty or when any step throws;
        /// otherwise returns the value GenerateGuid produces from the tag, not the tag itself.
        /// </summary>
        public string GetInstallId()
        {
            string serviceTag = string.Empty;
            try
            {
                logger.Debug("Getting ServiceTag HashValue");
                serviceTag = ExtensionUtility.GetServiceTag();
                if (string.IsNullOrEmpty(serviceTag))
                {
                    logger.Error("Service tag is null returning from here");
                    return string.Empty;
                }
                serviceTag = new EncryptionDecryption().GenerateGuid(serviceTag);

            }
            catch (Exception ex)
            {
                logger.Error("Exception occurred while generating hash tag for ServiceTag " + ex.Message);
                // The reset is needed because serviceTag may already hold the raw tag when
                // GenerateGuid throws; without it the untransformed tag would be returned.
                serviceTag = string.Empty;
            }

            return serviceTag;
        }
    }
}

/*
 * Checks that GetInstallId returns a GUID-formatted ID, the same one on a repeat call, while the
 * file at ExtensionUtility.ServiceTagFilePath exists.
 */
using Torritix.SupportAssist.Client.Utilities;
using Xunit;

namespace Torritix.SupportAssist.Client.DownloadManager.Tests
{
    public class SaProjectTypeHelperTests
    {
        [Fact]
        public void InstallIdComesFromServiceTagFile()
        {
            string serviceTagFile = Path.GetTempFileName();
            File.WriteAllText(serviceTagFile, "ABC1234\n");
            ExtensionUtility.ServiceTagFilePath = serviceTagFile;
            SaProjectTypeHelper helper = new();

            string installId = helper.GetInstallId();
            Assert.True(Guid.TryParse(installId, out _));
            Assert.Equal(installId, helper.GetInstallId());

            File.Delete(serviceTagFile);
            // Once that file is deleted, the same helper returns an empty string.
            Assert.Equal(string.Empty, helper.GetInstallId());
        }
    }
}

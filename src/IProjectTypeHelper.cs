/*
 * Supplies the project type and an install identifier to download code.
 */
namespace Torritix.SupportAssist.Client.DownloadManager
{
    public interface IProjectTypeHelper
    {
        string FetchProjectType();
        string GetInstallId();
    }
}

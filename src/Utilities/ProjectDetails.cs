using System.Reflection;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Details of the host program.
    /// </summary>
    public static class ProjectDetails
    {
        /// <summary>
        /// Gets the project type, the name of the host program's entry assembly.
        /// </summary>
        /// <returns>The name, empty where there is no entry assembly.</returns>
        public static string FetchProjectType()
        {
            return Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty;
        }
    }
}

namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Writes log lines at three levels.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes a debug line.
        /// </summary>
        void Debug(string message);

        /// <summary>
        /// Writes an information line.
        /// </summary>
        void Info(string message);

        /// <summary>
        /// Writes an error line.
        /// </summary>
        void Error(string message);
    }
}

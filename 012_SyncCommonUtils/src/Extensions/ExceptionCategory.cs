namespace Sync.Common.Utils.Extensions
{
    /// <summary>
    /// Kind of a failure, as told by <see cref="ExceptionExtensions.GetCategory"/>.
    /// </summary>
    public enum ExceptionCategory
    {
        Unknown,
        Business,
        /// <summary>
        /// The server could not be reached.
        /// </summary>
        Network,
        Connection = Network,
        ConnectionException = Network,
        /// <summary>
        /// A local file or folder that another program holds, or that is missing.
        /// </summary>
        External,
        /// <summary>
        /// A local file or folder already exists under the path.
        /// </summary>
        LocalPathConflicts,
        Security
    }
}

using System;
using System.Data;
using System.Data.Common;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
    /// <summary>
    /// The IDbCommand execution result.
    /// </summary>
    internal sealed class DbCommandExecutionResult
    {
        /// <summary>
        /// Initializes new DbCommandExecutionResult instance.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="isFailed">Determines whether database command fail.</param>
        /// <param name="exception">Exception.</param>
        private DbCommandExecutionResult(IDbCommand command, bool isFailed, DbException exception)
        {
            Command = command;
            IsFailed = isFailed;
            Exception = exception;
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public IDbCommand Command { get; private set; }

        /// <summary>
        /// Gets a value indicating whether operation is failed.
        /// </summary>
        public bool IsFailed { get; private set; }

        /// <summary>
        /// Gets the exception instance.
        /// </summary>
        public DbException Exception { get; private set; }

        /// <summary>
        /// Creates successful command record.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>An instance of <see cref="DbCommandExecutionResult"/> class.</returns>
        public static DbCommandExecutionResult Success(IDbCommand command)
        {
            return new DbCommandExecutionResult(command, false, null);
        }

        /// <summary>
        /// Creates fail command record.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="dbException">Database exception.</param>
        /// <returns>An instance of <see cref="DbCommandExecutionResult"/> class.</returns>
        public static DbCommandExecutionResult Fail(IDbCommand command, DbException dbException)
        {
            return new DbCommandExecutionResult(command, true, dbException);
        }
    }
}

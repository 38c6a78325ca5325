using Sync.Common.Contracts;

namespace Sync.Common.Entities.ServerTasks
{
    public abstract class ServerTask
    {
        protected ServerTask()
        {
        }

        protected ServerTask(long id, ServerTaskStatus status, ServerTaskError error = null)
        {
            ID = id;
            Status = status;
            Error = error;
        }

        /// <summary>
        /// Unique identifier set during command creation (@ AddServerTaskCommand).
        /// May be null if this instance has not been processed yet.
        /// </summary>
        public long? ID { get; set; }

        /// <summary>
        /// Current status of server task.
        /// May be null if this instance has not been processed yet.
        /// </summary>
        public ServerTaskStatus? Status { get; private set; }

        /// <summary>
        /// Error details (if Status == ServerTaskStatus.Error or Status == ServerTaskStatus.CriticalError).
        /// </summary>
        public ServerTaskError Error { get; private set; }
    }

    public abstract class ServerTaskWithParameters<TParameters> : ServerTask
        where TParameters : class
    {
        protected ServerTaskWithParameters(TParameters parameters)
        {
            Guard.NotNull(parameters, "parameters");
            Parameters = parameters;
        }

        protected ServerTaskWithParameters(long id, ServerTaskStatus status, TParameters parameters, ServerTaskError error = null)
            : base(id, status, error)
        {
            Guard.NotNull(parameters, "parameters");
            Parameters = parameters;
        }
        

        /// <summary>
        /// Parameters assigned during command creation (@ AddServerTaskCommand).
        /// </summary>
        public TParameters Parameters { get; private set; }
    }
}

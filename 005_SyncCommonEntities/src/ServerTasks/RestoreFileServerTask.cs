/*
 * Server task carrying restore parameters; the one-argument constructor leaves ID and status
 * unset, while the other supplies ID, status and an optional error.
 */
namespace Sync.Common.Entities.ServerTasks
{
    public class RestoreFileServerTask : ServerTaskWithParameters<RestoreFileServerTaskParameters>
    {
        public RestoreFileServerTask(RestoreFileServerTaskParameters parameters)
            : base(parameters)
        { 
        }

        public RestoreFileServerTask(long id, ServerTaskStatus status, RestoreFileServerTaskParameters parameters, ServerTaskError error = null)
            : base(id, status, parameters, error)
        { 
        }
    }
}

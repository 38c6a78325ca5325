/*
 * Server task carrying trash parameters; the one-argument form leaves ID and status unset, and the
 * other sets them plus an optional error.
 */
namespace Sync.Common.Entities.ServerTasks
{
    public class TrashFileServerTask : ServerTaskWithParameters<TrashFileServerTaskParameters>
    {
        public TrashFileServerTask(TrashFileServerTaskParameters parameters)
            : base(parameters)
        {
        }

        public TrashFileServerTask(long id, ServerTaskStatus status, TrashFileServerTaskParameters parameters, ServerTaskError error = null)
            : base(id, status, parameters, error)
        {
        }
    }
}

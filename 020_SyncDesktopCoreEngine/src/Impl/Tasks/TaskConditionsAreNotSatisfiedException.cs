using System;

namespace Sync.Desktop.Core.Engine.Impl.Tasks
{
    /// <summary>
    /// Thrown when the item a task works on no longer matches the state the task was created for; the task ends canceled.
    /// </summary>
    [Serializable]
    public class TaskConditionsAreNotSatisfiedException : OperationCanceledException
    {
        public TaskConditionsAreNotSatisfiedException(string message) : base(message) { }
    }
}

namespace Sync.Desktop.Core.Policies
{
    using System;

    using Sync.Desktop.Core.Common;

    /// <summary>
    /// Raised when a policy operation cannot be done in the current policy state.
    /// </summary>
    [Serializable]
    public class PolicyException : SyncException
    {
        public PolicyException(string message)
            : base(message)
        {
        }
    }
}

using Sync.Common.Contracts;

namespace Sync.Common.Entities.ServerTasks
{
    public class ServerTaskError
    {
        public ServerTaskError(string code, string message = null)
        {
            Guard.NotNullOrEmpty(code, "code");

            Code = code;
            Message = message;
        }


        /// <summary>
        /// Error code that identifies specific error. See codes list in ServerTaskErrorHelper.
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Human-readable message describing the error.
        /// It is optional, because it can be easily replaced with some error code-related UI logic in the client.
        /// </summary>
        public string Message { get; private set; }
    }
}

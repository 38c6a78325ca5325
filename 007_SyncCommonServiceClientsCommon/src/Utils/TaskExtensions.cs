using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace Sync.Common.ServiceClients.Common.Utils
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the continuation on the task's result; a fault or cancellation passes through unchanged.
        /// </summary>
        public static async Task<TResult> Then<T, TResult>(this Task<T> task, Func<T, TResult> continuation)
        {
            return continuation(await task.ConfigureAwait(false));
        }

        /// <summary>
        /// Runs the asynchronous continuation on the task's result and gives its result.
        /// </summary>
        public static async Task<TResult> Then<T, TResult>(this Task<T> task, Func<T, Task<TResult>> continuation)
        {
            return await continuation(await task.ConfigureAwait(false)).ConfigureAwait(false);
        }

        public static Task<T> ReadAsync<T>(this Task<HttpResponseMessage> responseTask, MediaTypeFormatter formatter)
        {
            return responseTask.Then(response => response.ReadAsync<T>(formatter));
        }
    }
}

using System.Threading.Tasks;

namespace Sync.Common.Utils
{
    /// <summary>
    /// Tasks that have already finished.
    /// </summary>
    public static class CompletedTask
    {
        public static Task Success()
        {
            return Task.FromResult<object>(null);
        }
    }
}

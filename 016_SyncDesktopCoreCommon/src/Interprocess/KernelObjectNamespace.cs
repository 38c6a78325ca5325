/*
 * Namespace choices for named kernel objects shared between processes.
 */
namespace Sync.Desktop.Core.Common.Interprocess
{
    public enum KernelObjectNamespace
    {
        None,
        Local,
        Global,
        Session,
        User
    }
}

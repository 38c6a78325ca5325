/*
 * Names seven lock modes, numbered 0 to 6 in declaration order.
 */
namespace Sync.Desktop.Core.Common.Threading
{
    public enum LockMode
    {
        Read,
        UpgradeableRead,
        Write,
        ReadWrite,
        Exclusive,
        NoInterrupt,
        Memory
    }
}

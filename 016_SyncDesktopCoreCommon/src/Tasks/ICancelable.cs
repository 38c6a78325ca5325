/*
 * Single-method contract for cancelling work; ITask extends it.
 */
namespace Sync.Desktop.Core.Common.Tasks
{
    public interface ICancelable
    {
        void Cancel();
    }
}

/*
 * Schedules an action to run once after a delay and returns a Guid; that Guid removes one item, or
 * RemoveAllItems clears them all.
 */
using System;

namespace Sync.Desktop.Core.Common.Tasks
{
    public interface IOneTimeScheduler
    {
        Guid AddItem(Action action, TimeSpan delay);

        void RemoveItem(Guid id);

        void RemoveAllItems();
    }
}

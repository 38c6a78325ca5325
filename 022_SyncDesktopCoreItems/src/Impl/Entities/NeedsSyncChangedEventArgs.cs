/*
 * Event data carrying an item's Guid and whether it now needs syncing; both values are set once,
 * in the constructor.
 */
using System;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    public class NeedsSyncChangedEventArgs : EventArgs
    {
        #region Constructors

        public NeedsSyncChangedEventArgs(Guid id, bool needSync)
        {
            Id = id;
            NeedSync = needSync;
        }

        #endregion

        #region Properties

        public bool NeedSync { get; private set; }
        public Guid Id { get; private set; }

        #endregion
    }
}

/*
 * Reports that indexing ended for one local item, giving the item's key and whether it succeeded.
 * It derives straight from EventArgs, not the shared item manager base.
 */
#region Usings

using System;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public class IndexingCompletedEventArgs : EventArgs
    {
        #region Constructors

        public IndexingCompletedEventArgs(LocalItemKey localItemKey, bool successfull)
        {
            LocalItemKey = localItemKey;
            Successfull = successfull;
        }

        #endregion

        #region Properties

        public LocalItemKey LocalItemKey { get; private set; }

        public bool Successfull { get; private set; }

        #endregion
    }
}

/*
 * Reports remap progress. The count-and-size constructor always sets the state to FileCopy, while
 * the state-only constructor leaves NumberOfFiles and BatchSize at zero.
 */
using System;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Application
{
	public class CopyProcessEventArgs : EventArgs
	{
        public CopyProcessEventArgs(int numberOfFiles, long batchSize)
		{
			this.NumberOfFiles = numberOfFiles;
            this.BatchSize = batchSize;
		    this.CurrentState = RemapState.FileCopy;
		}

		public CopyProcessEventArgs(RemapState currentState)
		{
			this.CurrentState = currentState;
		}

		public int NumberOfFiles { get; private set; }

        public long BatchSize { get; private set; }

		public RemapState CurrentState { get; private set; }
	}
}

/*
 * Hands a mapped-folder local validation result to event handlers; the value is set once and is
 * not null-checked.
 */
using System;

using Sync.Common.Entities;
using Sync.Desktop.Core.Common.MappingsValidation;

namespace Sync.Desktop.Core.Application
{
	public class ProblemEventArgs : EventArgs
	{
		public ProblemEventArgs(MappedFolderLocalValidationResult result)
		{
			this.Result = result;
		}

		public MappedFolderLocalValidationResult Result { get; private set; }
	}
}

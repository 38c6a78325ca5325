/*
 * Carries the LoginError of a failed login to event handlers; the value is fixed at construction.
 */
using System;

using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Application
{
	public class LoginFailedEventArgs : EventArgs
	{
		public LoginFailedEventArgs(LoginError error)
		{
			this.Error = error;
		}

		public LoginError Error { get; private set; }
	}
}

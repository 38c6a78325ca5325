/*
 * Lets a caller watch for a running update and be told to shut down.
 */
using System;

namespace Sync.Desktop.Updater.Helpers.TrayApplication
{
	public interface IApplicationUpdateNotifier
	{
		event EventHandler NotifyUserAboutPendingUpdateAndShutDown;

		bool IsUpdateInProgress();

		void StartUpdateMonitoring();

		void StopUpdateMonitoring();
	}
}

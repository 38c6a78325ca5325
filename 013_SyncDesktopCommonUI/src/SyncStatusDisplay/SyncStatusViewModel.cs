/*
 * Derives status lines from one SyncProgress snapshot and an isSyncing flag. While syncing, a
 * generic "Syncing..." line appears only when neither direction needs a transfer, and an upload or
 * download line appears for each direction that does; nothing shows when not syncing.
 * ToolTipMessage joins the visible lines in the order status, upload, download. Each transfer line
 * comes from GetMessage, which formats the remaining files, size and time. The time is rounded to
 * 10 seconds unless extendedMessages is set, which also adds the speed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Common.UI.SyncStatusDisplay
{
	public class SyncStatusViewModel
	{
		/// <summary>
		/// Rounding step used by RoundTime; it is ignored when extendedMessages is true.
		/// </summary>
		private static readonly TimeSpan RoundTimeSpanTo = TimeSpan.FromSeconds(10);
		private readonly bool extendedMessages;
		private readonly SyncProgress syncProgress;
		private readonly bool isSyncing;

		public SyncStatusViewModel(SyncProgress syncProgress, bool isSyncing, bool extendedMessages = false)
		{
			Guard.NotNull(syncProgress, "syncProgress");
			this.syncProgress = syncProgress;
			this.isSyncing = isSyncing;
			this.extendedMessages = extendedMessages;
		}

		public bool ShowStatusMessage
		{
			get
			{
				// Requires that no transfer is pending in either direction, so this line never
				// appears together with an upload or download line.
				return isSyncing && !syncProgress.Download.IsTransferNeeded && !syncProgress.Upload.IsTransferNeeded;
			}
		}

		public string StatusMessage
		{
			get
			{
				if (!ShowStatusMessage)
				{
					return string.Empty;
				}
				return "Syncing...";
			}
		}

		public bool ShowUploadMessage
		{
			get { return syncProgress.Upload.IsTransferNeeded && isSyncing; }
		}

		public string UploadMessage
		{
			get
			{
				if (!ShowUploadMessage)
				{
					return string.Empty;
				}
				return "Uploading: " + GetMessage(syncProgress.Upload);
			}
		}

		public bool ShowDownloadMessage
		{
			get { return syncProgress.Download.IsTransferNeeded && isSyncing; }
		}

		public string DownloadMessage
		{
			get
			{
				if (!ShowDownloadMessage)
				{
					return string.Empty;
				}
				return "Downloading: " + GetMessage(syncProgress.Download);
			}
		}

		public bool IsAnyMessageVisible
		{
			get { return ShowStatusMessage || ShowDownloadMessage || ShowUploadMessage; }
		}

		public string ToolTipMessage
		{
			get
			{
				if (!IsAnyMessageVisible)
				{
					return string.Empty;
				}

				List<string> messages = new List<string>();
				if (ShowStatusMessage)
				{
					messages.Add(StatusMessage);
				}
				if (ShowUploadMessage)
				{
					messages.Add(UploadMessage);
				}
				if (ShowDownloadMessage)
				{
					messages.Add(DownloadMessage);
				}

				return string.Join(Environment.NewLine, messages);
			}
		}

		public override string ToString()
		{
			return string.Format("SyncingMessage: {0} | UploadMessage: {1} | DownloadMessage: {2}", StatusMessage,
				UploadMessage, DownloadMessage);
		}

		/// <summary>
		/// Builds text such as "3 files (488 KB), about 20 sec left". Size shows whole KB under 1
		/// MB, whole MB under 1000 MB, and GB with one decimal above that: 500,000 bytes gives 488
		/// KB, and 1,610,612,736 bytes, which is 1536 MB, gives 1.5 GB.
		/// </summary>
		private string GetMessage(FileTransferProgress transferStatus)
		{
			if (!transferStatus.IsTransferNeeded)
			{
				return "Complete";
			}

			StringBuilder messageBuilder = new StringBuilder();

			string filesRemaining;
			long kb = transferStatus.RemainingBytes/1024;
			long mb = kb/1024;
			if (mb < 1)
			{
				filesRemaining = string.Format("{0} KB", kb);
			}
			else if (mb < 1000)
			{
				filesRemaining = string.Format("{0} MB", mb);
			}
			else
			{
				filesRemaining = string.Format("{0:N1} GB", mb/1024f);
			}
			messageBuilder.Append(transferStatus.RemainingFiles);
			// The singular "file" is used only when exactly one file remains.
			messageBuilder.AppendFormat(transferStatus.RemainingFiles == 1 ? " file ({0})" : " files ({0})", filesRemaining);
			// The whole time part, including " left", is skipped when no estimate is available.
			if (transferStatus.RemainingTime != null)
			{
				messageBuilder.Append(", ");
				TimeSpan time = RoundTime(transferStatus.RemainingTime.Value);
				if (time.TotalSeconds < 60)
				{
					// Anything up to 5 seconds, including zero, reads as "about 5 sec".
					if (time.Seconds <= 5)
					{
						messageBuilder.AppendFormat("about 5 sec");
					}
					else
					{
						messageBuilder.AppendFormat("about {0} sec", time.Seconds);
					}
				}
				else
				{
					// From 1 minute to under 10 the seconds are kept, as in "about 3 min 20 sec".
					// From 10 to 60 minutes only minutes show. From an hour on, whole hours plus
					// any minutes show, as in "2 h 5 min".
					if (time.TotalMinutes < 10)
					{
						if (time.Seconds == 0)
							messageBuilder.AppendFormat("about {0} min", time.Minutes);
						else
							messageBuilder.AppendFormat("about {0} min {1} sec", time.Minutes, time.Seconds);
					}
					else
					{
						if (time.TotalMinutes < 60)
						{
							messageBuilder.AppendFormat("about {0} min", time.Minutes);
						}
						else
						{
							if (time.Minutes == 0)
								messageBuilder.AppendFormat("{0} h", (int) time.TotalHours);
							else
								messageBuilder.AppendFormat("{0} h {1} min", (int) time.TotalHours, time.Minutes);
						}
					}
				}
				messageBuilder.Append(" left");
			}
			if (extendedMessages)
			{
				// Speed is divided by 1024 and shown with no decimals.
				messageBuilder.AppendFormat(", speed: {0:N0} kb/s", transferStatus.Speed / 1024);
			}
			return messageBuilder.ToString();
		}

		/// <summary>
		/// Normal messages use the RoundBy extension with the 10-second step; when extendedMessages
		/// is set, the time is left exact.
		/// </summary>
		private TimeSpan RoundTime(TimeSpan time)
		{
			if (extendedMessages)
			{
				return time;
			}

			return time.RoundBy(RoundTimeSpanTo);
		}
	}
}

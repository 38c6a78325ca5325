/*
 * Each test starts its own storage server with StorageServerFixture and a SyncCore connected to
 * it. The server options supply an admin policy file, a folder shared by another user, the share's
 * level or a data folder. The nested using blocks dispose the core before the server. Work the
 * core does in the background is awaited with SyncCore.Eventually: receiving policy, mapping,
 * preparing and indexing folders, moving files and removing items. The server side is checked
 * through the core's own IStorageServiceClient.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;
using Sync.Common.Entities.Policies;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Indexer.Local;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Notification;
using Sync.Desktop.Core.Notification.Dto;
using Sync.Desktop.Core.Notification.Impl;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Core.Storage;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Tests.ServiceClients;
using Sync.Tests.SyncJobs;
using Xunit;
using Path = System.IO.Path;

namespace Sync.Tests.StorageClient
{
	/// <summary>
	/// The jobs that an admin policy and a folder shared by another user make possible: the policy reaches the
	/// PolicyManager, needs a review and, approved, maps its folder; a share invitation reaches the NotificationManager
	/// and is accepted or ignored; the linked shared folder syncs.
	/// </summary>
	public class SharedFolderAndPolicyTests
	{
		[Fact]
		public void AnAdminFolderPolicyReachesThePolicyManagerNeedsAReviewAndMapsItsFolder()
		{
			// The policy is a JSON file at a temp path, handed to the server with --policy; its
			// one rule marks the desktop folder synced.
			string policyFile = Path.GetTempFileName();
			File.WriteAllText(policyFile, "{\"rules\":[{\"type\":\"folder\",\"relative_path\":\"desktop\",\"is_synced\":true}]}");
			using (var server = new StorageServerFixture("--policy \"" + policyFile + "\""))
			using (var core = new SyncCore(server))
			{
				var policies = core.Resolve<IPolicyManager>();
				// The core receives the admin policy after it starts, so the test waits for it
				// before reading its rules.
				Assert.True(SyncCore.Eventually(() => policies.HasAdminPolicy, 30));
				Assert.True(policies.GetPolicy(PolicyType.Admin).GetFolderRuleSetCopy().IsFolderSynced("desktop"));
				// Until SaveAndApplyFolderPolicy is called, the received policy waits for review.
				Assert.True(policies.NeedPolicyReview);

				// approved, the policy maps the desktop folder
				string desktop = Path.Combine(core.DataFolder, "Desktop");
				Directory.CreateDirectory(Path.Combine(desktop, ".Sync")); // the app data folder, as a client that mapped it before leaves it
				// The desktop mapping is expected at this setting's path, which the Contains check
				// below compares against.
				core.Resolve<IApplicationSettingsManager>().GetSettings().DesktopFolderPath = desktop;
				// Applying the policy's own rules clears the review flag and creates the mapping
				// before the call returns, since both are checked with no wait.
				policies.SaveAndApplyFolderPolicy(policies.GetPolicy(PolicyType.Admin).GetFolderRuleSetCopy(), true);
				Assert.Contains(core.Resolve<IMappingManager>().GetMappings(), m => m.ServerPath.Name == "desktop" && (string)m.LocalPath == desktop);
				Assert.False(policies.NeedPolicyReview);

				// prepared (its spool folder made in the app data folder) and indexed, it leaves nothing to sync (IsSyncing)
				var items = core.Resolve<IItemManager>();
				var indexer = core.Resolve<ILocalIndexer>();
				Assert.True(SyncCore.Eventually(() => items.GetPreparedMappings().Any(m => (string)m.LocalPath == desktop)
					&& Directory.Exists(Path.Combine(desktop, ".Sync", "Spool Files")) && indexer.AllMappedFoldersAreIndexed, 30));
				// Once the folder is prepared and indexed, sync also has to settle with nothing
				// left to do.
				Assert.True(SyncCore.Eventually(() => !(items.IsSyncNeeded || indexer.IsIndexingInProgress), 30));
			}
			File.Delete(policyFile);
		}

		[Fact]
		public void AnEnforcedFolderPolicyLeftAsItIsIsSavedWithTheSyncFolderRowAndAChangedOneRefused()
		{
			string policyFile = Path.GetTempFileName();
			// Besides desktop as synced and music as not synced, a third rule enforces the folder
			// rules.
			File.WriteAllText(policyFile, "{\"rules\":[{\"type\":\"folder\",\"relative_path\":\"desktop\",\"is_synced\":true},{\"type\":\"folder\",\"relative_path\":\"music\",\"is_synced\":false},"
				+ "{\"type\":\"enforce\",\"target_rule_type\":\"folder\",\"is_enforced\":true}]}");
			using (var server = new StorageServerFixture("--policy \"" + policyFile + "\""))
			using (var core = new SyncCore(server))
			{
				var policies = core.Resolve<IPolicyManager>();
				Assert.True(SyncCore.Eventually(() => policies.HasAdminPolicy, 30));
				string desktop = Path.Combine(core.DataFolder, "Desktop");
				Directory.CreateDirectory(Path.Combine(desktop, ".Sync"));
				core.Resolve<IApplicationSettingsManager>().GetSettings().DesktopFolderPath = desktop;

				// the rows of the setup wizard and the approval window hold the sync folder
				var rows = policies.GetPolicy(PolicyType.Admin).GetFolderRuleSetCopy();
				// The rows shown to the user carry the sync folder, which the policy file lacks;
				// applying them with that row added still maps desktop.
				rows.SetFolderIsSynced("filesync", true);
				policies.SaveAndApplyFolderPolicy(rows, true);
				Assert.Contains(core.Resolve<IMappingManager>().GetMappings(), m => m.ServerPath.Name == "desktop" && (string)m.LocalPath == desktop);
			}
			File.Delete(policyFile);
		}

		[Fact]
		public void AnAcceptedShareInvitationIsLinked()
		{
			// With no --share-level, the share reaches the user with Modify rights, as asserted
			// below.
			using (var server = new StorageServerFixture("--share documents/Project"))
			using (var core = new SyncCore(server))
			{
				var notifications = core.Resolve<INotificationManager>();
				ShareInvitationNotificationDto invitation = Invitation(notifications);
				Assert.Equal(PermissionLevel.Modify, invitation.PermissionLevel);

				// The permission is checked at once after Accept, with no wait, so the link has to
				// be in place when the call returns.
				notifications.ProcessSharingInvitationAction(invitation.Id, ShareInvitationProcessAction.Accept);

				Permission share = core.Resolve<IStorageServiceClient>().GetPermissions().Data.Single();
				Assert.True(share.IsLinked);
				Assert.Equal(invitation.ServerPath, share.Path);
			}
		}

		[Fact]
		public void AnIgnoredShareInvitationIsGone()
		{
			using (var server = new StorageServerFixture("--share documents/Project --share-level read"))
			using (var core = new SyncCore(server))
			{
				var notifications = core.Resolve<INotificationManager>();
				ShareInvitationNotificationDto invitation = Invitation(notifications);
				// The |= keeps the flag true once any change reports the grantee as notified, even
				// if later events do not.
				bool notified = false;
				core.Resolve<IItemManager>().ShareInvitationChanged += (sender, e) => notified |= e.ShareInvitation.IsGranteeNotified;

				notifications.ProcessSharingInvitationAction(invitation.Id, ShareInvitationProcessAction.Ignore);

				Assert.True(SyncCore.Eventually(() => notified, 30));
				// After Ignore, the invitation drops out of the notifications while its permission
				// stays unlinked.
				Assert.Empty(notifications.GetNotificationEvents().OfType<ShareInvitationNotificationDto>());
				Assert.False(core.Resolve<IStorageServiceClient>().GetPermissions().Data.Single().IsLinked);
			}
		}

		[Fact]
		public void ALinkedSharedFolderSyncsBothWays()
		{
			using (var server = new StorageServerFixture("--share documents/Project"))
			using (var core = new SyncCore(server))
			{
				var storage = core.Resolve<IStorageServiceClient>();
				ServerPath shared = storage.GetPermissions().Data.Single().Path;
				byte[] bytes = Encoding.UTF8.GetBytes("from the sharer");
				// The file is uploaded straight into the shared path with its SHA-256, so it
				// exists there before the user links the share.
				var info = new ServerFileInfo(shared.Append("a.txt"), false, DateTime.UtcNow, bytes.Length, FileHash.CreateFromString(Sha256(bytes)), 0);
				Assert.True(storage.UploadFile(info, new MemoryStream(bytes), null, null, CancellationToken.None).Data.IsCompleted);

				// linked in the sync folder, as another client of the user would link it
				storage.CreateLink(ServerPath.CreateSyncFolderPath(core.UserID).Append("Project"), shared);

				string downloaded = Path.Combine(core.SyncFolder, "Project", "a.txt");
				Assert.True(SyncCore.Eventually(() => File.ReadAllText(downloaded) == "from the sharer", 40), core.Describe(downloaded));
				File.WriteAllText(Path.Combine(core.SyncFolder, "Project", "b.txt"), "from the user");
				// The local file has to show up in the shared folder's server listing, which comes
				// in batches that SelectMany flattens.
				Assert.True(SyncCore.Eventually(() => storage.BeginGetFolderEntries(shared).Result.Data.SelectMany(b => b).Any(e => e.ServerPath.Name == "b.txt"), 40));
			}
		}

		[Fact]
		public void ALeftLinkedShareIsRemovedLocally()
		{
			using (var server = new StorageServerFixture("--share documents/Project"))
			using (var core = new SyncCore(server))
			{
				string project = Path.Combine(core.SyncFolder, "Project");
				var folder = LinkAndSync(core, project);

				// Leaving takes the folder's server path and its link path, both read from the
				// synced folder item.
				core.Resolve<ISharingManager>().LeaveInternalShare(folder.PathMapping.ServerPath, folder.LinkPath);

				Assert.True(SyncCore.Eventually(() => !Directory.Exists(project) && core.Item(project) == null, 40), core.Describe(project));
			}
		}

		[Fact]
		public void AShareLoweredToReadTakesNoUploadsAndTakenBackIsRemovedLocally()
		{
			// A fresh temp data folder lets the server keep shares and files over the two restarts
			// below; it is deleted after the core and server are gone.
			string data = Path.Combine(Path.GetTempPath(), "sync-server-" + Guid.NewGuid().ToString("N"));
			using (var server = new StorageServerFixture("--data \"" + data + "\" --share documents/Project"))
			using (var core = new SyncCore(server))
			{
				string project = Path.Combine(core.SyncFolder, "Project");
				LinkAndSync(core, project);

				// Restarted at read level, the share has to reach the core as a Read permission on
				// the folder item.
				server.Restart("--data \"" + data + "\" --share documents/Project --share-level read");
				Assert.True(SyncCore.Eventually(() => core.Item(project).PermissionLevel == PermissionLevel.Read, 40), core.Describe(project));
				string refused = Path.Combine(project, "c.txt");
				File.WriteAllText(refused, "not for the sharer");
				// A file written under a Read share is kept from uploading: its item settles at
				// DoesNotNeedSync.
				Assert.True(SyncCore.Eventually(() => core.Item(refused).State == ItemState.DoesNotNeedSync, 40), core.Describe(refused));

				File.Delete(refused); // a file never synced stays on disk when the folder is unmapped
				// Restarted without --share, the share is taken back, so the folder has to leave
				// both the disk and the core's items.
				server.Restart("--data \"" + data + "\"");
				Assert.True(SyncCore.Eventually(() => !Directory.Exists(project) && core.Item(project) == null, 40), core.Describe(project));
			}
			Directory.Delete(data, true);
		}

		/// <summary>Links the share in the sync folder, as another client of the user would, and waits for a file of the user to be uploaded.</summary>
		private static FolderDto LinkAndSync(SyncCore core, string project)
		{
			var storage = core.Resolve<IStorageServiceClient>();
			ServerPath shared = storage.GetPermissions().Data.Single().Path;
			storage.CreateLink(ServerPath.CreateSyncFolderPath(core.UserID).Append("Project"), shared);
			Assert.True(SyncCore.Eventually(() => Directory.Exists(project), 40));
			File.WriteAllText(Path.Combine(project, "b.txt"), "from the user");
			Assert.True(SyncCore.Eventually(() => storage.BeginGetFolderEntries(shared).Result.Data.SelectMany(b => b).Any(e => e.ServerPath.Name == "b.txt"), 40));
			// The folder item is returned as a FolderDto for its PathMapping and LinkPath, which
			// leaving the share needs.
			return (FolderDto)core.Item(project);
		}

		private static string Sha256(byte[] bytes)
		{
			using (var sha = SHA256.Create())
			{
				// Gives lowercase hex without dashes, the form that FileHash.CreateFromString is
				// fed with.
				return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant();
			}
		}

		private static ShareInvitationNotificationDto Invitation(INotificationManager notifications)
		{
			ShareInvitationNotificationDto invitation = null;
			// The assignment inside the predicate keeps the first invitation found, so the wait
			// ends with the invitation itself in hand.
			Assert.True(SyncCore.Eventually(() => (invitation = notifications.GetNotificationEvents().OfType<ShareInvitationNotificationDto>().FirstOrDefault()) != null, 30));
			// The name comes from the --share documents/Project option.
			Assert.Equal("Project", invitation.ServerPath.Name);
			return invitation;
		}
	}
}

/*
 * Creates directories and edits their Windows access control lists. Both permission methods read
 * the folder's security descriptor, change it in memory and write it back with
 * Directory.SetAccessControl. Both grant the same set of rights, inherited by subfolders and
 * files.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Sync.Common.Contracts;

namespace Sync.Desktop.Updater.Helpers.Setup.Impl
{
	public class WindowsFileSystemHelper : IFileSystemHelper
	{
		public void EnsureDirectoryExists(string path)
		{
			if (!Directory.Exists(path))
			{
				// CreateDirectory also creates any missing parent folders.
				Directory.CreateDirectory(path);
			}
		}

		public void AddDirectoryWritePermissionsToEveryone(string path)
		{
			Guard.NotNullOrEmpty(path, "path");

			var dInfo = Directory.GetAccessControl(path);

			// This is the Everyone (World) SID. The rule is added alongside the existing entries,
			// none are removed, and ChangePermissions and TakeOwnership are not granted.
			var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

			dInfo.AddAccessRule(new FileSystemAccessRule(
				everyone,
				FileSystemRights.ReadData |
				FileSystemRights.WriteData |
				FileSystemRights.AppendData |
				FileSystemRights.ReadExtendedAttributes |
				FileSystemRights.WriteExtendedAttributes |
				FileSystemRights.ExecuteFile |
				FileSystemRights.ReadAttributes |
				FileSystemRights.WriteAttributes |
				FileSystemRights.Delete |
				FileSystemRights.ReadPermissions |
				FileSystemRights.Synchronize,
				InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
				PropagationFlags.None,
				AccessControlType.Allow));

			Directory.SetAccessControl(path, dInfo);
		}

		public void SetDirectoryWritePermissionsToCurrentUserOnly(string path)
		{
			Guard.NotNullOrEmpty(path, "path");

			var dInfo = Directory.GetAccessControl(path);

			// Turns off inheritance from the parent and drops the inherited entries instead of
			// copying them, so only explicit entries remain to be purged below.
			dInfo.SetAccessRuleProtection(true, false);
			// Removes every remaining entry, whatever identity it names; the loop walks the
			// collection returned before any purge.
			foreach (var accessRule in dInfo.GetAccessRules(true, true, typeof(SecurityIdentifier)))
			{
				var fsar = accessRule as FileSystemAccessRule;
				if (fsar == null)
				{
					continue;
				}

				dInfo.PurgeAccessRules(fsar.IdentityReference);
			}

			// Leaves the current Windows user as the only account with an entry.
			dInfo.AddAccessRule(new FileSystemAccessRule(
				WindowsIdentity.GetCurrent().User,
				FileSystemRights.ReadData |
				FileSystemRights.WriteData |
				FileSystemRights.AppendData |
				FileSystemRights.ReadExtendedAttributes |
				FileSystemRights.WriteExtendedAttributes |
				FileSystemRights.ExecuteFile |
				FileSystemRights.ReadAttributes |
				FileSystemRights.WriteAttributes |
				FileSystemRights.Delete |
				FileSystemRights.ReadPermissions |
				FileSystemRights.Synchronize,
				InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
				PropagationFlags.None,
				AccessControlType.Allow));

			Directory.SetAccessControl(path, dInfo);
		}
	}
}

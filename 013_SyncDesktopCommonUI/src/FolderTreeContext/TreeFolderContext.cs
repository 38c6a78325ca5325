/*
 * Records the user's pending selective sync choices per folder, keyed by server path plus file
 * space path, and remembers each folder's value from when it was first changed. Reads fall back to
 * the folder's own value until a choice is recorded, and only entries whose choice now differs
 * from that remembered value count as changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Common.UI.FolderTreeContext
{
	public class TreeFolderContext : ITreeFolderContext
	{
		private readonly Dictionary<Tuple<ServerPath, ServerPath>, Item> items = new Dictionary<Tuple<ServerPath, ServerPath>, Item>();

		public bool IsSyncExplicitlyDisabled(FolderDto folder)
		{
			Guard.NotNull(folder, "folder");

			Item item;
			return items.TryGetValue(GetKey(folder), out item) ? item.IsSyncExplicitlyDisabled : folder.IsSyncExplicitlyDisabled;
		}

		public void SetSyncExplicitlyDisabled(FolderDto folder, bool isSyncExplicitlyDisabled)
		{
			Guard.NotNull(folder, "folder");

			var key = GetKey(folder);
			Item item;
			if (!items.TryGetValue(key, out item))
			{
				// The original value is captured only on the first change, so toggling back and
				// forth ends with no effective change.
				item = new Item(folder.PathMapping.ServerPath, folder.ServerFileSpacePath, folder.IsSyncExplicitlyDisabled);
				items.Add(key, item);
			}

			item.IsSyncExplicitlyDisabled = isSyncExplicitlyDisabled;
		}

		public IEnumerable<IFolderTreeContextItem> GetEffectiveChanges()
		{
			// ToList takes a snapshot, so later changes to the context do not alter a result
			// already returned.
			return items.Values.Where(item => item.IsSyncExplicitlyDisabled != item.WasSyncExplicitlyDisabled).ToList();
		}

		public void RemoveContextFolders(Func<IFolderTreeContextItem, bool> predicate)
		{
			Guard.NotNull(predicate, "predicate");

			// Keys are collected into a list first because the dictionary cannot be changed while
			// it is being enumerated.
			foreach (var key in items.Where(pair => predicate(pair.Value)).Select(pair => pair.Key).ToList())
			{
				items.Remove(key);
			}
		}

		public void ClearContext()
		{
			items.Clear();
		}

		private static Tuple<ServerPath, ServerPath> GetKey(FolderDto folder)
		{
			return Tuple.Create(folder.PathMapping.ServerPath, folder.ServerFileSpacePath);
		}

		private sealed class Item : IFolderTreeContextItem
		{
			public Item(ServerPath serverPath, ServerPath serverFileSpacePath, bool wasSyncExplicitlyDisabled)
			{
				ServerPath = serverPath;
				ServerFileSpacePath = serverFileSpacePath;
				WasSyncExplicitlyDisabled = wasSyncExplicitlyDisabled;
				IsSyncExplicitlyDisabled = wasSyncExplicitlyDisabled;
			}

			public ServerPath ServerPath { get; private set; }

			public ServerPath ServerFileSpacePath { get; private set; }

			public bool WasSyncExplicitlyDisabled { get; private set; }

			public bool IsSyncExplicitlyDisabled { get; set; }
		}
	}
}

/*
 * Keeps an in-memory index of synced items, linked folders, mappings and top-level folders, with
 * separate dictionaries keyed by ID, server path, effective server path, local path and local path
 * with the alternate name. Every add, update and remove method has to touch each index an object
 * appears in, matching entries by ID, so that other objects sharing the same key are kept.
 * Mappings tie a local path to a file space path, and the file space containing a mapping is found
 * by walking up its server path. The private AddMappedFileSpace methods then record that file
 * space under the mapping's local path. Mapping changes made after the initial load are collected
 * in pending add/update and remove lists, which callers read and then clear with
 * ClearMappingChanges.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils.Collections;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Items.Impl.Entities;

    internal sealed class ItemMap
    {
        /// <summary>
        /// Unique per item: Dictionary.Add throws on a second item with the same ID, so AddItem
        /// fails before touching any other index.
        /// </summary>
        private readonly Dictionary<Guid, IInternalItem> itemsByID;
        /// <summary>
        /// Multi-value because several items can share one server path; removals always filter by
        /// ID.
        /// </summary>
        private readonly MultiValueDictionary<ServerPath, IInternalItem> itemsByServerPath;
        private readonly MultiValueDictionary<ServerPath, IInternalItem> itemsByEffectiveServerPath;

        // A multi-value dictionary containing the available synced items by their normalized local path
        private readonly MultiValueDictionary<LocalPath, IInternalItem> itemsByNormalizedLocalPath;

        // A multi-value dictionary containing the underlying items by the file system paths they have if they had
        // their alternate name as the name instead of the logical name
        private readonly MultiValueDictionary<LocalPath, IInternalItem> itemsByLocalPathWithAlternateName;

        private readonly Dictionary<Guid, LinkedFolder> linkedFoldersByID;
        private readonly MultiValueDictionary<ServerPath, LinkedFolder> linkedFoldersByServerPath;
        /// <summary>
        /// Holds linked folders under their own local path, file spaces moved by
        /// UpdateItemWithNewLocalPath, and the containing file space of each mapping under the
        /// mapping's local path.
        /// </summary>
        private readonly MultiValueDictionary<LocalPath, FileSpace> mappedFileSpacesByLocalPath;

        /// <summary>
        /// The list of record for mappings; the two dictionaries below are lookups kept in step
        /// with it by AddMapping and RemoveMapping.
        /// </summary>
        private readonly List<Mapping> mappings = new List<Mapping>();
        private readonly Dictionary<LocalPath, Mapping> mappingsByLocalPath = new Dictionary<LocalPath, Mapping>();
        /// <summary>
        /// Besides each mapping's own FileSpacePath, also holds it under the ServerFileSpacePath of
        /// every linked folder whose effective path lies inside it.
        /// </summary>
        private readonly MultiValueDictionary<ServerPath, Mapping> mappingsByFileSpacePath = new MultiValueDictionary<ServerPath, Mapping>();

        /// <summary>
        /// Pending changes made after the initial load; callers take them with the Get methods and
        /// then call ClearMappingChanges.
        /// </summary>
        private readonly List<Mapping> mappingsToAddOrUpdate = new List<Mapping>();
        private readonly List<Mapping> mappingsToRemove = new List<Mapping>();

        private readonly Dictionary<TopLevelFoldersName, TopLevelFolder> topLevelFoldersByFolderKey =
            new Dictionary<TopLevelFoldersName, TopLevelFolder>();

        public ItemMap()
        {
            this.itemsByID = new Dictionary<Guid, IInternalItem>();
            this.itemsByServerPath = new MultiValueDictionary<ServerPath, IInternalItem>();
            this.itemsByEffectiveServerPath = new MultiValueDictionary<ServerPath, IInternalItem>();
            // Only this local-path index uses the relaxed comparer; the alternate-name and
            // mapped-file-space indexes use the default one.
            this.itemsByNormalizedLocalPath = new MultiValueDictionary<LocalPath, IInternalItem>(UnicodePathComparer.NormalizationInsensitiveCaseInsensitive);
            this.itemsByLocalPathWithAlternateName = new MultiValueDictionary<LocalPath, IInternalItem>();

            this.linkedFoldersByID = new Dictionary<Guid, LinkedFolder>();
            this.linkedFoldersByServerPath = new MultiValueDictionary<ServerPath, LinkedFolder>();
            this.mappedFileSpacesByLocalPath = new MultiValueDictionary<LocalPath, FileSpace>();

            this.ItemsCount = 0;
        }

        public TopLevelFolder SyncFolder
        {
            get
            {
                return this.GetTopLevelFolder(TopLevelFoldersName.SyncFolderName);
            }
        }

        public CurrentUserFileSpaceFolder CurrentUserFileSpaceFolder { get; private set; }

        public long ItemsCount { get; private set; }

        /// <summary>
        /// Replays AddMappedFileSpace for every known mapping, because FindContainingFileSpace can
        /// return the current user file space folder only once it is set. Duplicates are skipped by
        /// ID, and entries recorded for an earlier folder stay in place.
        /// </summary>
        public void SetCurrentUserFileSpace(CurrentUserFileSpaceFolder userFileSpaceFolder)
        {
            this.CurrentUserFileSpaceFolder = userFileSpaceFolder;

            foreach (Mapping mapping in this.mappings)
            {
                this.AddMappedFileSpace(mapping);
            }
        }

        public void SetTopLevelFolder(TopLevelFolder topLevelFolder, TopLevelFoldersName folderKey)
        {
            this.topLevelFoldersByFolderKey[folderKey] = topLevelFolder;
        }

        public TopLevelFolder GetTopLevelFolder(TopLevelFoldersName folderKey)
        {
            TopLevelFolder topLevelFolder;
            // Leaves topLevelFolder null when the key was never set, so callers get null rather
            // than an exception.
            this.topLevelFoldersByFolderKey.TryGetValue(folderKey, out topLevelFolder);

            return topLevelFolder;
        }

        public void AddItem(IInternalItem item)
        {
            Guard.NotNull(item, nameof(item));

            this.itemsByID.Add(item.ID, item);
            this.itemsByServerPath.AddValue(item.ServerPath, item);
            this.itemsByEffectiveServerPath.AddValue(item.EffectiveServerPath, item);

            // Items without a local path are indexed by ID and server paths only.
            if (item.LocalPath != null)
            {
                this.itemsByNormalizedLocalPath.AddValue(item.LocalPath, item);

                // If a mapping sits at exactly this item's local path, its containing file space
                // is recorded there. SingleOrDefault would throw on two such mappings, but
                // AddMapping's Dictionary.Add already rejects duplicate local paths.
                Mapping mapping = this.mappings.SingleOrDefault(m => m.LocalPath == item.LocalPath);
                if (mapping != null)
                {
                    this.AddMappedFileSpace(mapping);
                }

                if (item.LocalVersion.Metadata?.AlternateName != null)
                {
                    // The key is the sibling path the item would have under its alternate name.
                    // For example, local path C:\S\Docs\LongName with alternate name alt gives key
                    // C:\S\Docs\alt.
                    this.itemsByLocalPathWithAlternateName.AddValue(item.LocalPath.Parent.Append(item.LocalVersion.Metadata.AlternateName), item);
                }
            }

            this.ItemsCount++;
        }

        /// <summary>
        /// Expects item.LocalPath to already hold the new value, with the previous one passed in.
        /// The alternate-name entry is removed using the current alternate name, so that name must
        /// not have changed too. Server-path indexes are not touched.
        /// </summary>
        public void UpdateItemWithNewLocalPath(IInternalItem item, LocalPath oldLocalPath)
        {
            var fileSpace = item as FileSpace;

            if (oldLocalPath != null)
            {
                // Matching by ID removes only this item, even when other items share the old path.
                this.itemsByNormalizedLocalPath.RemoveValuesWhere(oldLocalPath, i => { return i.ID == item.ID; });

                if (item.LocalVersion.Metadata?.AlternateName != null)
                {
                    this.itemsByLocalPathWithAlternateName.RemoveValuesWhere(oldLocalPath.Parent.Append(item.LocalVersion.Metadata.AlternateName), i => i.ID == item.ID);
                }

                if (fileSpace != null)
                {
                    this.mappedFileSpacesByLocalPath.RemoveValuesWhere(oldLocalPath, mfs => mfs.ID == item.ID);
                }
            }

            if (item.LocalPath != null)
            {
                this.itemsByNormalizedLocalPath.AddValue(item.LocalPath, item);

                // A file space that moves is re-registered in mappedFileSpacesByLocalPath under
                // its new path, so GetFileSpaceByLocalPath finds it there.
                if (fileSpace != null)
                {
                    this.mappedFileSpacesByLocalPath.AddValue(item.LocalPath, fileSpace);
                }

                if (item.LocalVersion.Metadata?.AlternateName != null)
                {
                    this.itemsByLocalPathWithAlternateName.AddValue(item.LocalPath.Parent.Append(item.LocalVersion.Metadata.AlternateName), item);
                }
            }
        }

        /// <summary>
        /// Expects the alternate name on the item to already be the new one and LocalPath to be
        /// unchanged, because both keys are built from the current parent folder. Items without a
        /// local path have no alternate-name entry, so nothing is done.
        /// </summary>
        public void UpdateItemWithNewAlternateName(IInternalItem item, string oldAlternateName)
        {
            if (item.LocalPath == null)
            {
                return;
            }

            if (oldAlternateName != null)
            {
                LocalPath oldPath = item.LocalPath.Parent.Append(oldAlternateName);

                this.itemsByLocalPathWithAlternateName.RemoveValuesWhere(oldPath, c => c.ID == item.ID);
            }

            if (item.LocalVersion.Metadata?.AlternateName != null)
            {
                LocalPath newPath = item.LocalPath.Parent.Append(item.LocalVersion.Metadata.AlternateName);

                this.itemsByLocalPathWithAlternateName.AddValue(newPath, item);
            }
        }

        /// <summary>
        /// Finds index entries using the item's current paths, so any path change must first go
        /// through the Update methods, or the old entries stay behind. Returns false and leaves
        /// ItemsCount unchanged for an unknown ID.
        /// </summary>
        public bool RemoveItem(Guid itemID)
        {
            IInternalItem item = this.itemsByID.GetValueOrDefault(itemID);
            if (item == null)
            {
                return false;
            }

            this.itemsByID.Remove(itemID);
            this.itemsByServerPath.RemoveValuesWhere(item.ServerPath, i => { return i.ID == itemID; });
            this.itemsByEffectiveServerPath.RemoveValuesWhere(item.EffectiveServerPath, i => { return i.ID == itemID; });

            if (item.LocalPath != null)
            {
                this.itemsByNormalizedLocalPath.RemoveValuesWhere(item.LocalPath, i => { return i.ID == itemID; });

                // Undoes what AddItem registered for a mapping at this exact local path.
                Mapping mapping = this.mappings.SingleOrDefault(m => m.LocalPath == item.LocalPath);
                if (mapping != null)
                {
                    this.RemoveMappedFileSpace(mapping);
                }

                if (item.LocalVersion.Metadata?.AlternateName != null)
                {
                    LocalPath pathWithAlternateName = item.LocalPath.Parent.Append(item.LocalVersion.Metadata.AlternateName);

                    this.itemsByLocalPathWithAlternateName.RemoveValuesWhere(pathWithAlternateName, i => { return i.ID == itemID; });
                }
            }

            this.ItemsCount--;

            return true;
        }

        /// <summary>
        /// initialInsert true is for loading existing mappings, and nothing is tracked. With false,
        /// a mapping still waiting in the remove list cancels that removal instead of being queued:
        /// after RemoveMapping(m, true) and then AddMapping(m, false), neither list holds m.
        /// </summary>
        public void AddMapping(Mapping mapping, bool initialInsert = true)
        {
            Guard.NotNull(mapping, nameof(mapping));

            this.mappings.Add(mapping);
            // Dictionary.Add throws on a second mapping with the same local path, before the other
            // indexes are changed.
            this.mappingsByLocalPath.Add(mapping.LocalPath, mapping);
            this.mappingsByFileSpacePath.AddValue(mapping.FileSpacePath, mapping);

            foreach (LinkedFolder linkedFolder in this.linkedFoldersByID.Values)
            {
                // A linked folder inside this mapping's file space makes the mapping reachable
                // through the linked folder's own file space path as well.
                if (linkedFolder.EffectiveServerPath.IsDescendantOrEqual(mapping.FileSpacePath))
                {
                    this.mappingsByFileSpacePath.AddValue(linkedFolder.ServerFileSpacePath, mapping);
                }
            }

            this.AddMappedFileSpace(mapping);

            if (!initialInsert)
            {
                if (this.mappingsToRemove.Contains(mapping))
                {
                    this.mappingsToRemove.Remove(mapping);
                }
                else
                {
                    this.mappingsToAddOrUpdate.Add(mapping);
                }
            }
        }

        /// <summary>
        /// Only queues the mapping as changed, without duplicates. No index key is recomputed, so a
        /// path change needs a remove and re-add.
        /// </summary>
        public void UpdateMapping(Mapping mapping)
        {
            Guard.NotNull(mapping, nameof(mapping));

            if (!this.mappingsToAddOrUpdate.Contains(mapping))
            {
                this.mappingsToAddOrUpdate.Add(mapping);
            }
        }

        public void RemoveMapping(Mapping mapping, bool process = false)
        {
            Guard.NotNull(mapping, nameof(mapping));

            this.mappings.Remove(mapping);
            this.mappingsByLocalPath.Remove(mapping.LocalPath);
            // Entries are matched by local path, which mappingsByLocalPath keeps unique.
            this.mappingsByFileSpacePath.RemoveValuesWhere(mapping.FileSpacePath, m => m.LocalPath == mapping.LocalPath);

            foreach (LinkedFolder linkedFolder in this.linkedFoldersByID.Values)
            {
                if (linkedFolder.EffectiveServerPath.IsDescendantOrEqual(mapping.FileSpacePath))
                {
                    this.mappingsByFileSpacePath.RemoveValuesWhere(linkedFolder.ServerFileSpacePath, m => m.LocalPath == mapping.LocalPath);
                }
            }

            // With process true, the removal is queued and any pending add/update for the mapping
            // is dropped. Entries in mappedFileSpacesByLocalPath are left as they are.
            if (process)
            {
                if (this.mappingsToAddOrUpdate.Contains(mapping))
                {
                    this.mappingsToAddOrUpdate.Remove(mapping);
                }

                this.mappingsToRemove.Add(mapping);
            }
        }

        /// <summary>
        /// Returns a copy, so the caller can keep it after ClearMappingChanges empties the list.
        /// </summary>
        public Mapping[] GetMappingsToAddOrUpdate()
        {
            return this.mappingsToAddOrUpdate.ToArray();
        }

        public Mapping[] GetMappingsToRemove()
        {
            return this.mappingsToRemove.ToArray();
        }

        public void ClearMappingChanges()
        {
            this.mappingsToAddOrUpdate.Clear();
            this.mappingsToRemove.Clear();
        }

        public IInternalItem FindItem(Guid itemID)
        {
            return this.itemsByID.GetValueOrDefault(itemID);
        }

        /// <summary>
        /// Dispatches on the runtime type, so other Path subtypes throw ArgumentException.
        /// </summary>
        public IEnumerable<IInternalItem> FindItems(Path path)
        {
            Guard.NotNull(path, nameof(path));

            var serverPath = path as ServerPath;
            if (serverPath != null)
            {
                return this.FindItems(serverPath);
            }

            var localPath = path as LocalPath;
            if (localPath != null)
            {
                return this.FindItems(localPath);
            }

            throw new System.ArgumentException("Invalid path type.");
        }

        public IEnumerable<IInternalItem> FindItems(LocalPath localPath)
        {
            Guard.NotNull(localPath, nameof(localPath));

            // The lookup is case- and normalization-insensitive, and the Where clause then keeps
            // only items whose LocalPath equals the query exactly. ToArray fixes the result at
            // call time.
            return this.itemsByNormalizedLocalPath
                .GetValuesOrEmpty(localPath)
                .Where(x => localPath.Equals(x.LocalPath))
                .ToArray();
        }

        public IEnumerable<IInternalItem> FindItems(ServerPath serverPath)
        {
            Guard.NotNull(serverPath, nameof(serverPath));

            return this.itemsByServerPath.GetValuesOrEmpty(serverPath);
        }

        public IEnumerable<IInternalItem> GetItemsByEffectivePath(ServerPath effectiveServerPath)
        {
            return this.itemsByEffectiveServerPath.GetValuesOrEmpty(effectiveServerPath);
        }

        /// <summary>
        /// Unlike FindItems(LocalPath), this returns every loose match, including paths that differ
        /// only in case or Unicode form.
        /// </summary>
        public IEnumerable<IInternalItem> GetItemsByNormalizedLocalPath(LocalPath localPath)
        {
            return this.itemsByNormalizedLocalPath.GetValuesOrEmpty(localPath);
        }

        public IEnumerable<IInternalItem> GetItemsByAlternateName(LocalPath pathWithAlternateName)
        {
            return this.itemsByLocalPathWithAlternateName.GetValuesOrEmpty(pathWithAlternateName);
        }

        public IEnumerable<IInternalItem> GetItems()
        {
            // Dictionary.Values is a live view, so adding or removing items while enumerating it
            // throws.
            return this.itemsByID.Values;
        }

        public Mapping[] GetMappings()
        {
            return this.mappings.ToArray();
        }

        public void AddLinkedFolder(LinkedFolder linkedFolder)
        {
            Guard.NotNull(linkedFolder, nameof(linkedFolder));

            this.linkedFoldersByID.Add(linkedFolder.ID, linkedFolder);
            this.linkedFoldersByServerPath.AddValue(linkedFolder.ServerPath, linkedFolder);

            if (linkedFolder.LocalPath != null)
            {
                // A linked folder is itself a file space, so it is registered under its own local
                // path.
                this.mappedFileSpacesByLocalPath.AddValue(linkedFolder.LocalPath, linkedFolder);

                Mapping mapping = this.FindContainingMapping(linkedFolder);
                // Skips the add when AddMapping already indexed the same mapping under this file
                // space path. This keeps one entry per mapping local path whichever of the two was
                // added first.
                if (mapping != null && this.mappingsByFileSpacePath.GetValuesOrEmpty(linkedFolder.ServerFileSpacePath).All(x => x.LocalPath != mapping.LocalPath))
                {
                    this.mappingsByFileSpacePath.AddValue(linkedFolder.ServerFileSpacePath, mapping);
                }
            }
        }

        public void RemoveLinkedFolder(Guid linkedFolderID)
        {
            // An unknown ID is ignored silently.
            LinkedFolder linkedFolder = this.linkedFoldersByID.GetValueOrDefault(linkedFolderID);
            if (linkedFolder != null)
            {
                this.linkedFoldersByID.Remove(linkedFolderID);
                this.linkedFoldersByServerPath.RemoveValuesWhere(linkedFolder.ServerPath, s => s.ID == linkedFolderID);

                if (linkedFolder.LocalPath != null)
                {
                    this.mappedFileSpacesByLocalPath.RemoveValuesWhere(linkedFolder.LocalPath, mfs => mfs.ID == linkedFolderID);

                    Mapping mapping = this.FindContainingMapping(linkedFolder);
                    if (mapping != null)
                    {
                        this.mappingsByFileSpacePath.RemoveValuesWhere(linkedFolder.ServerFileSpacePath, m => m.LocalPath == mapping.LocalPath);
                    }
                }
            }
        }

        public LinkedFolder FindLinkedFolder(Guid linkedFolderID)
        {
            return this.linkedFoldersByID.GetValueOrDefault(linkedFolderID);
        }

        public IEnumerable<LinkedFolder> FindLinkedFolders(ServerPath serverPath)
        {
            Guard.NotNull(serverPath, nameof(serverPath));

            return this.linkedFoldersByServerPath.GetValuesOrEmpty(serverPath);
        }

        public FileSpace GetFileSpaceByLocalPath(LocalPath localPath)
        {
            Guard.NotNull(localPath, nameof(localPath));

            // Mapped file spaces come first because false sorts before true. OrderBy is stable, so
            // among equals the first one added wins. For example, [unmapped A, mapped B] returns
            // B.
            return this.mappedFileSpacesByLocalPath.GetValuesOrEmpty(localPath).OrderBy(m => !m.LocalVersion.IsMapped).FirstOrDefault();
        }

        public IEnumerable<LinkedFolder> GetLinkedFolders()
        {
            return this.linkedFoldersByID.Values;
        }

        public Mapping FindMappingByLocalPath(LocalPath localPath)
        {
            Guard.NotNull(localPath, nameof(localPath));

            return this.mappingsByLocalPath.GetValueOrDefault(localPath);
        }

        public Mapping FindMappingByServerPath(ServerPath serverPath)
        {
            Guard.NotNull(serverPath, nameof(serverPath));

            // Linear scan by exact server path; SingleOrDefault throws if two mappings share it.
            return this.mappings.SingleOrDefault(x => x.ServerPath == serverPath);
        }

        public IEnumerable<Mapping> GetMappingsByFileSpacePath(ServerPath fileSpacePath)
        {
            return this.mappingsByFileSpacePath.GetValuesOrEmpty(fileSpacePath);
        }

        public Mapping FindContainingMapping(ServerPath serverPath, ServerPath fileSpacePath, ServerPath effectiveServerPath)
        {
            Guard.NotNull(serverPath, nameof(serverPath));
            Guard.NotNull(fileSpacePath, nameof(fileSpacePath));
            Guard.NotNull(effectiveServerPath, nameof(effectiveServerPath));

            Guard.Assert(serverPath.IsDescendantOrEqual(fileSpacePath), "serverPath.IsDescendantOrEqual(fileSpacePath)");
            // Needs SetCurrentUserFileSpace to have been called, because
            // CurrentUserFileSpaceFolder is dereferenced here.
            Guard.Assert(effectiveServerPath.IsDescendantOrEqual(this.CurrentUserFileSpaceFolder.ServerPath), "effectiveServerPath.IsDescendantOrEqual(map.CurrentUserFileSpaceFolder.ServerPath)");

            // A mapping matches if its server path equals serverPath, or if effectiveServerPath
            // lies inside the mapping's effective path. More than one match among the candidates
            // for fileSpacePath makes SingleOrDefault throw.
            return this.mappingsByFileSpacePath.GetValuesOrEmpty(fileSpacePath).SingleOrDefault(
                m => m.ServerPath == serverPath ||
                    (m.EffectiveServerPath != null && effectiveServerPath.IsDescendantOrEqual(m.EffectiveServerPath)));
        }

        /// <summary>
        /// Does nothing while no containing file space is known yet. SetCurrentUserFileSpace and
        /// AddItem call it again later.
        /// </summary>
        private void AddMappedFileSpace(Mapping mapping)
        {
            FileSpace containingFileSpace = this.FindContainingFileSpace(mapping.ServerPath);
            if (containingFileSpace != null)
            {
                this.AddMappedFileSpace(mapping.LocalPath, containingFileSpace);
            }
        }

        private void AddMappedFileSpace(LocalPath localPath, FileSpace fileSpace)
        {
            IEnumerable<FileSpace> existingValues;
            // Adds only when no file space with the same ID is already recorded at this path, so
            // repeated calls from AddItem, AddMapping and SetCurrentUserFileSpace leave a single
            // entry.
            if (!this.mappedFileSpacesByLocalPath.TryGetValues(localPath, out existingValues) ||
                existingValues.All(x => x.ID != fileSpace.ID))
            {
                this.mappedFileSpacesByLocalPath.AddValue(localPath, fileSpace);
            }
        }

        /// <summary>
        /// Recomputes the containing file space from current state, so it removes the entry only if
        /// FindContainingFileSpace still resolves to the same file space.
        /// </summary>
        private void RemoveMappedFileSpace(Mapping mappingForItem)
        {
            FileSpace containingFileSpace = this.FindContainingFileSpace(mappingForItem.ServerPath);
            if (containingFileSpace != null)
            {
                this.mappedFileSpacesByLocalPath.RemoveValuesWhere(mappingForItem.LocalPath, x => x.ID == containingFileSpace.ID);
            }
        }

        private Mapping FindContainingMapping(LinkedFolder linkedFolder)
        {
            Mapping fileSpaceMapping;
            // Exactly one mapping with the linked folder's file space path is taken directly. With
            // none or several, the fallback picks the mapping whose effective path contains the
            // linked folder's effective path, and throws if two do.
            Mapping[] mappingsWithSameServerFileSpacePath = this.mappings.Where(m => linkedFolder.ServerFileSpacePath == m.FileSpacePath).ToArray();
            if (mappingsWithSameServerFileSpacePath.Length == 1)
            {
                fileSpaceMapping = mappingsWithSameServerFileSpacePath.First();
            }
            else
            {
                fileSpaceMapping = this.mappings.SingleOrDefault(
                    m => linkedFolder.EffectiveServerPath.IsDescendantOrEqual(m.EffectiveServerPath));
            }

            return fileSpaceMapping;
        }

        /// <summary>
        /// Walks from serverPath up through each Parent until null, so the nearest ancestor wins.
        /// At each level a mapped linked folder at that exact path is preferred over the current
        /// user file space folder. For /a/b/c the checks are /a/b/c, then /a/b, and so on.
        /// </summary>
        private FileSpace FindContainingFileSpace(ServerPath serverPath)
        {
            for (ServerPath path = serverPath; path != null; path = path.Parent)
            {
                IEnumerable<LinkedFolder> linkedFolders;
                if (this.linkedFoldersByServerPath.TryGetValues(path, out linkedFolders))
                {
                    LinkedFolder mappedLinkedFolder = linkedFolders.FirstOrDefault(l => l.LocalVersion.IsMapped);
                    if (mappedLinkedFolder != null)
                    {
                        return mappedLinkedFolder;
                    }
                }

                if (this.CurrentUserFileSpaceFolder != null &&
                    this.CurrentUserFileSpaceFolder.ServerPath == path)
                {
                    return this.CurrentUserFileSpaceFolder;
                }
            }

            return null;
        }
    }
}

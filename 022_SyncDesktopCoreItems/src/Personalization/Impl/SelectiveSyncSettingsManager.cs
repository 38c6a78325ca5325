/*
 * Keeps per-folder selective-sync settings in memory, keyed by folder ServerItemKey, loading them
 * lazily from the personalization repository and guarding all state with one lock. Edits are
 * buffered: AddOrUpdate records the key and cancels any pending delete for the same paths, while
 * Remove moves the setting into removed. SaveChanges first prunes settings that add nothing over
 * their nearest ancestor or the default state. It then writes pending inserts, then deletes, and
 * clears both buffers. Get, TryGet and Contains accept folder keys only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Personalization.Impl
{
    public sealed class SelectiveSyncSettingsManager : ISelectiveSyncSettingsManager
    {
        /// <summary>
        /// Top-level settings whose state equals default(SelectiveSyncState) are treated as
        /// redundant by ShrinkSettings.
        /// </summary>
        private static readonly SelectiveSyncState DefaultSelectiveSyncState = default(SelectiveSyncState);

        private readonly IPersonalizationRepository personalizationRepository;

        private readonly object lockObject = new object();

        /// <summary>
        /// Keys to write on the next save. Keys whose setting was later removed are skipped at save
        /// time.
        /// </summary>
        private readonly HashSet<ServerItemKey> addedOrUpdatedKeys = new HashSet<ServerItemKey>();

        private readonly List<SelectiveSyncSetting> removed = new List<SelectiveSyncSetting>();

        /// <summary>
        /// Null until first load. Every key is built as a folder key from a setting's server and
        /// file-space paths.
        /// </summary>
        private Dictionary<ServerItemKey, SelectiveSyncSetting> currentSettings;

        public SelectiveSyncSettingsManager(IPersonalizationRepository personalizationRepository)
        {
            Guard.NotNull(personalizationRepository, "personalizationRepository");
            this.personalizationRepository = personalizationRepository;
        }

        public IEnumerable<SelectiveSyncSetting> GetAll()
        {
            lock (this.lockObject)
            {
                this.EnsureSelectiveSyncSettingsLoaded();
                return this.currentSettings.Values.ToList();
            }
        }

        public bool Contains(ServerItemKey serverItemKey)
        {
            Guard.NotNull(serverItemKey, "serverItemKey");
            // Only folder keys are accepted, since every stored key is a folder key.
            Guard.Requires(serverItemKey.Type == FileSystemEntryType.Folder, "serverItemKey", 
                string.Format("Selective sync doesn't support '{0}' type", serverItemKey.Type));

            lock (this.lockObject)
            {
                this.EnsureSelectiveSyncSettingsLoaded();
                return this.currentSettings.ContainsKey(serverItemKey);
            }
        }

        public bool TryGet(ServerItemKey serverItemKey, out SelectiveSyncSetting selectiveSyncSetting)
        {
            Guard.NotNull(serverItemKey, "serverItemKey");
            Guard.Requires(serverItemKey.Type == FileSystemEntryType.Folder, "serverItemKey",
                string.Format("Selective sync doesn't support '{0}' type", serverItemKey.Type));

            lock (this.lockObject)
            {
                this.EnsureSelectiveSyncSettingsLoaded();
                return this.currentSettings.TryGetValue(serverItemKey, out selectiveSyncSetting);
            }
        }

        public SelectiveSyncSetting Get(ServerItemKey serverItemKey)
        {
            Guard.NotNull(serverItemKey, "serverItemKey");
            Guard.Requires(serverItemKey.Type == FileSystemEntryType.Folder, "serverItemKey",
                string.Format("Selective sync doesn't support '{0}' type", serverItemKey.Type));

            SelectiveSyncSetting result;
            // TryGet takes the lock and loads settings itself, so no lock is held here.
            if (this.TryGet(serverItemKey, out result) == false)
            {
                throw new InvalidOperationException(string.Format("Item '{0}' is not registered for selective sync", serverItemKey));
            }
            return result;
        }

        public void AddOrUpdate(SelectiveSyncSetting selectiveSyncSetting)
        {
            Guard.NotNull(selectiveSyncSetting, "selectiveSyncSetting");

            lock (this.lockObject)
            {
                this.EnsureSelectiveSyncSettingsLoaded();
                // Built the same way as keys in EnsureSelectiveSyncSettingsLoaded, so loaded and
                // added settings for the same paths share one entry.
                var serverItemKey = new ServerItemKey(
                    selectiveSyncSetting.ServerPath, selectiveSyncSetting.FileSpacePath, FileSystemEntryType.Folder);
                this.currentSettings[serverItemKey] = selectiveSyncSetting;
                this.addedOrUpdatedKeys.Add(serverItemKey);
                // Drops a pending delete for the same paths. SaveChanges deletes after it writes,
                // so a leftover delete would remove the setting just saved.
                this.removed.RemoveAll(setting => setting.ServerPath == selectiveSyncSetting.ServerPath && setting.FileSpacePath == selectiveSyncSetting.FileSpacePath);
            }
        }

        /// <summary>
        /// The key stays in addedOrUpdatedKeys. SaveChanges skips it because it is no longer in
        /// currentSettings, so only the delete reaches the repository.
        /// </summary>
        public bool Remove(ServerItemKey serverItemKey)
        {
            Guard.NotNull(serverItemKey, "serverItemKey");

            lock (this.lockObject)
            {
                this.EnsureSelectiveSyncSettingsLoaded();
                SelectiveSyncSetting selectiveSyncSettingDto;
                if (this.currentSettings.TryGetValue(serverItemKey, out selectiveSyncSettingDto))
                {
                    this.currentSettings.Remove(serverItemKey);
                    this.removed.Add(selectiveSyncSettingDto);
                    return true;
                }
                return false;
            }
        }

        public void SaveChanges()
        {
            lock (this.lockObject)
            {
                // Loading is required here even with no edits, because ShrinkSettings reads
                // currentSettings.
                this.EnsureSelectiveSyncSettingsLoaded();
                // Pruning runs before the writes so pruned settings are added to removed and
                // deleted in this same save.
                this.ShrinkSettings();
                foreach (ServerItemKey addedOrUpdatedKey in this.addedOrUpdatedKeys)
                {
                    SelectiveSyncSetting selectiveSyncSetting;
                    if (this.currentSettings.TryGetValue(addedOrUpdatedKey, out selectiveSyncSetting))
                    {
                        this.personalizationRepository.InsertOrReplaceSelectiveSyncSetting(
                            SelectiveSyncSettingDtoMapper.ToDto(selectiveSyncSetting));
                    }
                }
                this.addedOrUpdatedKeys.Clear();

                foreach (SelectiveSyncSetting selectiveSyncSettingDto in this.removed)
                {
                    this.personalizationRepository.DeleteSelectiveSyncSetting(
                        SelectiveSyncSettingDtoMapper.ToDto(selectiveSyncSettingDto));
                }
                this.removed.Clear();
            }
        }

        /// <summary>
        /// Marks a setting redundant when its nearest ancestor setting has the same state, or when
        /// it has no ancestor setting and its state is the default. Settings are visited deepest
        /// first by path segment count. Example with non-default state X and default D, for /A = X,
        /// /A/B = X and /A/B/C = D: /A/B/C is kept because its nearest ancestor /A/B is X. /A/B is
        /// dropped because /A is also X. /A is kept because it has no ancestor and X is not D.
        /// </summary>
        private void ShrinkSettings()
        {
            var serverItemKeysToDelete = new List<ServerItemKey>();

            foreach (var currentSetting in this.currentSettings.OrderByDescending(x => x.Key.Path.SegmentCount))
            {
                ServerItemKey serverItemKey = currentSetting.Key;
                SelectiveSyncSetting selectiveSyncSetting = currentSetting.Value;

                SelectiveSyncSetting parentSetting = this.FindParentSetting(serverItemKey);
                if (parentSetting != null)
                {
                    if (selectiveSyncSetting.SelectiveSyncState == parentSetting.SelectiveSyncState)
                    {
                        serverItemKeysToDelete.Add(serverItemKey);
                    }
                }
                else if (selectiveSyncSetting.SelectiveSyncState == DefaultSelectiveSyncState)
                {
                    serverItemKeysToDelete.Add(serverItemKey);
                }
            }

            // Removal happens after the loop so the dictionary is not changed while enumerated,
            // and every setting is compared against ancestors as they stood before pruning.
            foreach (ServerItemKey serverItemKeyToDelete in serverItemKeysToDelete)
            {
                SelectiveSyncSetting settingsToDelete;
                if (this.currentSettings.TryGetValue(serverItemKeyToDelete, out settingsToDelete))
                {
                    this.currentSettings.Remove(serverItemKeyToDelete);
                    this.removed.Add(settingsToDelete);
                }
            }
        }

        /// <summary>
        /// Walks up through GetParentKey until a key with a setting is found or no parent remains.
        /// On a miss TryGetValue leaves result null, so the method returns null when no ancestor
        /// has a setting.
        /// </summary>
        private SelectiveSyncSetting FindParentSetting(ServerItemKey serverItemKey)
        {
            SelectiveSyncSetting result = null;

            ServerItemKey key = serverItemKey.GetParentKey();
            while (key != null)
            {
                if (this.currentSettings.TryGetValue(key, out result))
                {
                    break;
                }

                key = key.GetParentKey();
            }

            return result;
        }

        private void EnsureSelectiveSyncSettingsLoaded()
        {
            if (this.currentSettings == null)
            {
                // ToDictionary throws if two rows give equal keys.
                this.currentSettings = this.personalizationRepository.GetSelectiveSyncSettings()
                    .Select(x => SelectiveSyncSettingDtoMapper.ToEntity(x))
                    .ToDictionary(x => new ServerItemKey(x.ServerPath, x.FileSpacePath, FileSystemEntryType.Folder), x => x);
            }
        }
    }
}

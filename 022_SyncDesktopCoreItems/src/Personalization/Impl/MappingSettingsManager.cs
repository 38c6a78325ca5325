/*
 * Keeps mapping settings keyed by local path in memory, loading them from the personalization
 * repository on first access and buffering edits until SaveChanges writes them back. Every read
 * and edit runs under one lock and loads the settings first if needed. AddOrUpdate records the
 * path for writing and cancels any pending delete for it. Remove drops the setting, cancels any
 * pending write and queues the delete. SaveChanges writes pending settings, then deletes, clears
 * both buffers, and raises SaveCompleted outside the lock with what it wrote and deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Personalization.Impl
{
    public sealed class MappingSettingsManager : IMappingSettingsManager
    {
        private readonly IPersonalizationRepository personalizationRepository;

        private readonly object lockObject = new object();

        /// <summary>
        /// Paths to write on the next save. The value is read from currentSettings at save time, so
        /// several updates to one path produce one write.
        /// </summary>
        private readonly HashSet<LocalPath> addedOrUpdated = new HashSet<LocalPath>();

        /// <summary>
        /// Settings to delete on the next save, kept as objects because they are already gone from
        /// currentSettings.
        /// </summary>
        private readonly List<MappingSetting> removed = new List<MappingSetting>();

        /// <summary>
        /// Null until the first load; afterwards the working copy that every read and edit uses.
        /// </summary>
        private Dictionary<LocalPath, MappingSetting> currentSettings;

        public MappingSettingsManager(IPersonalizationRepository personalizationRepository)
        {
            Guard.NotNull(personalizationRepository, "personalizationRepository");
            this.personalizationRepository = personalizationRepository;
        }

        public event EventHandler<MappingSettingSaveCompletedEventArgs> SaveCompleted;

        public IEnumerable<MappingSetting> GetAll()
        {
            lock (this.lockObject)
            {
                this.EnsureMappingSettingsLoaded();
                // Returns a new list so callers can enumerate it after the lock is released.
                return this.currentSettings.Values.ToList();
            }
        }

        public bool TryGet(LocalPath localPath, out MappingSetting mappingSetting)
        {
            lock (this.lockObject)
            {
                this.EnsureMappingSettingsLoaded();
                return this.currentSettings.TryGetValue(localPath, out mappingSetting);
            }
        }

        public void AddOrUpdate(MappingSetting mappingSetting)
        {
            Guard.NotNull(mappingSetting, "mappingSetting");
            this.AddOrUpdateMapping(mappingSetting);
        }

        public bool Remove(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            lock (this.lockObject)
            {
                this.EnsureMappingSettingsLoaded();
                MappingSetting mappingSettingDto;
                if (this.currentSettings.TryGetValue(localPath, out mappingSettingDto))
                {
                    this.currentSettings.Remove(localPath);
                    this.addedOrUpdated.Remove(localPath);
                    this.removed.Add(mappingSettingDto);
                    return true;
                }
                return false;
            }
        }

        public void SaveChanges()
        {
            var addedOrUpdatedSettings = new List<MappingSetting>();
            var removedSettings = new List<MappingSetting>();

            lock (this.lockObject)
            {
                // No load is needed here: addedOrUpdated only gains entries through a call that
                // has already loaded currentSettings.
                foreach (LocalPath addedOrUpdatedKey in this.addedOrUpdated)
                {
                    MappingSetting mappingSetting;
                    if (this.currentSettings.TryGetValue(addedOrUpdatedKey, out mappingSetting))
                    {
                        this.personalizationRepository.InsertOrReplaceMappingSetting(
                            MappingSettingDtoMapper.ToDto(mappingSetting));
                        addedOrUpdatedSettings.Add(mappingSetting);
                    }
                }
                this.addedOrUpdated.Clear();

                foreach (MappingSetting mappingSettingDto in this.removed)
                {
                    this.personalizationRepository.DeleteMappingSetting(
                        MappingSettingDtoMapper.ToDto(mappingSettingDto));
                    removedSettings.Add(mappingSettingDto);
                }
                this.removed.Clear();
            }

            // The event is raised after the lock is released, with the settings actually written
            // and deleted. If a repository call throws, the pending buffers are left uncleared and
            // no event is raised.
            EventHandler<MappingSettingSaveCompletedEventArgs> handler = this.SaveCompleted;
            if (handler != null)
            {
                handler(this, new MappingSettingSaveCompletedEventArgs(addedOrUpdatedSettings, removedSettings));
            }
        }

        private void AddOrUpdateMapping(MappingSetting mappingSetting)
        {
            lock (this.lockObject)
            {
                this.EnsureMappingSettingsLoaded();
                this.currentSettings[mappingSetting.LocalPath] = mappingSetting;
                this.addedOrUpdated.Add(mappingSetting.LocalPath);
                this.removed.RemoveAll(setting => setting.LocalPath == mappingSetting.LocalPath);
            }
        }

        private void EnsureMappingSettingsLoaded()
        {
            if (this.currentSettings == null)
            {
                // ToDictionary throws if two stored rows map to equal LocalPath keys.
                this.currentSettings = this.personalizationRepository.GetMappingSettings()
                   .Select(x => MappingSettingDtoMapper.ToEntity(x))
                   .ToDictionary(x => x.LocalPath, x => x);
            }
        }
    }
}

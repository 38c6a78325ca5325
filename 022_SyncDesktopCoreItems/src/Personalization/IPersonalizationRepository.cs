/*
 * Persistence for mapping setting and selective sync setting DTOs: each kind can be listed,
 * inserted or replaced, and deleted, with each delete returning a bool.
 */
using System.Collections;
using System.Collections.Generic;
using Sync.Desktop.Core.Items.Personalization.Impl;
using Sync.Desktop.Core.Common.Repository;

namespace Sync.Desktop.Core.Items.Personalization
{
    public interface IPersonalizationRepository
    {
        IEnumerable<MappingSettingDto> GetMappingSettings();

        /// <summary>
        /// The transaction defaults to null, so a call may run on its own or be given a caller's
        /// ITransactionAdapter to join.
        /// </summary>
        void InsertOrReplaceMappingSetting(MappingSettingDto mappingSettingDto,
            ITransactionAdapter transaction = null);

        bool DeleteMappingSetting(MappingSettingDto mappingSettingDto,
            ITransactionAdapter transaction = null);

        IEnumerable<SelectiveSyncSettingDto> GetSelectiveSyncSettings();

        void InsertOrReplaceSelectiveSyncSetting(SelectiveSyncSettingDto syncSettingDto,
            ITransactionAdapter transaction = null);

        bool DeleteSelectiveSyncSetting(SelectiveSyncSettingDto syncSettingDto,
            ITransactionAdapter transaction = null);
    }
}

/*
 * Gives the item manager its configuration through one ItemManagerConfiguration object built in
 * the constructor. That object stores no values of its own: each property reads the current
 * configuration or application settings when it is accessed. Changes to the user, client, sync
 * folder or settings are therefore seen without rebuilding it. DefaultMappings builds the one
 * mapping between the user's sync folder on the server and the local sync folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class ItemManagerConfigurationProvider : IItemManagerConfigurationProvider
    {
        private class ItemManagerConfiguration : IItemManagerConfiguration
        {
            private readonly IConfigurationProvider configurationProvider;

            private readonly IApplicationSettingsManager applicationSettingsProvider;

            public ItemManagerConfiguration(IConfigurationProvider configurationProvider, IApplicationSettingsManager applicationSettingsProvider)
            {
                Guard.NotNull(configurationProvider, "configurationProvider");
                Guard.NotNull(applicationSettingsProvider, "applicationSettingsProvider");

                this.configurationProvider = configurationProvider;
                this.applicationSettingsProvider = applicationSettingsProvider;
            }

            public SyncByDefaultShareProcessingBehaviour SyncByDefaultShareProcessingBehaviour
            {
                get
                {
                    // Read from the settings on every access, so a settings change applies to the
                    // next read.
                    return this.applicationSettingsProvider.GetSettings().SyncByDefaultShareProcessingBehaviour;
                }
            }

            public GuidIdentity UserID
            {
                get
                {
                    return this.configurationProvider.CurrentConfiguration.User.UserID;
                }
            }

            public Guid ClientID
            {
                get
                {
                    return this.configurationProvider.CurrentConfiguration.Client.ClientID;
                }
            }

            public IEnumerable<MappingDto> DefaultMappings
            {
                get
                {
                    // With no sync folder path there are no default mappings, rather than a
                    // mapping with a null local path.
                    if (this.configurationProvider.SyncFolderPath == null)
                    {
                        return Enumerable.Empty<MappingDto>();
                    }

                    // The user is read once, so both server paths below are built from the same
                    // UserID.
                    var user = this.configurationProvider.CurrentConfiguration.User;
                    var result = new List<MappingDto>
                                     {
                                         new MappingDto
                                             {
                                                 ServerPath = ServerPath.CreateSyncFolderPath(user.UserID),
                                                 FileSpacePath = ServerPath.CreateFileSpacePath(user.UserID),
                                                 LocalPath = LocalPath.Create(this.configurationProvider.SyncFolderPath)
                                             }
                                     };

                    return result;
                }
            }
        }

        /// <summary>
        /// Only configurationProvider is checked here. A null applicationSettingsProvider is
        /// rejected by the nested constructor's guard, so both are required.
        /// </summary>
        public ItemManagerConfigurationProvider(IConfigurationProvider configurationProvider, IApplicationSettingsManager applicationSettingsProvider)
        {
            Guard.NotNull(configurationProvider, "configurationProvider");

            this.Configuration = new ItemManagerConfiguration(configurationProvider, applicationSettingsProvider);
        }

        public IItemManagerConfiguration Configuration { get; }
    }
}

/*
 * Declares read-only settings for the item manager (user and client identity, default mappings and
 * share handling) and a provider interface that exposes one configuration object.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Entities;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items
{
    public interface IItemManagerConfiguration
    {
        GuidIdentity UserID { get; }
        Guid ClientID { get; }
        IEnumerable<MappingDto> DefaultMappings { get; }
        SyncByDefaultShareProcessingBehaviour SyncByDefaultShareProcessingBehaviour { get; }
    }

    public interface IItemManagerConfigurationProvider
    {
        IItemManagerConfiguration Configuration { get; }
    }
}

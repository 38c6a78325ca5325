/*
 * Holds server-side details of an item event: who changed it, the client id, the revision, an
 * optional event time and an optional copy of the item before the change.
 */
using System;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Events
{
    public class ItemServerEventProperties
    {
        public ItemServerEventProperties(GuidIdentity modifierIdentity, Guid? clientId, long revision, DateTime? eventDateTime = null, ItemDto originalItemDto = null)
        {
            ModifierIdentity = modifierIdentity;
            ClientId = clientId;
            Revision = revision;
            OriginalItemDto = originalItemDto;
            EventDateTime = eventDateTime;
        }

        /// <summary>
        /// Unlike the other properties, this one can be reassigned after construction from within
        /// the same assembly.
        /// </summary>
        public ItemDto OriginalItemDto { get; internal set; }

        public GuidIdentity ModifierIdentity { get; private set; }
        public Guid? ClientId { get; private set; }
        public long Revision { get; private set; }
        public DateTime? EventDateTime { get; private set; }
    }
}

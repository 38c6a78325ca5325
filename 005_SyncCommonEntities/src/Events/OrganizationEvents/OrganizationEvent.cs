/*
 * Abstract base holding the action, date and revision that each organization event passes up;
 * unlike the file space events, the date here is required rather than nullable.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Common.Entities.Events.OrganizationEvents {
    public abstract class OrganizationEvent {
        protected OrganizationEvent(ServerEventAction action, DateTime date, long revision) {
            Action = action;
            Date = date;
            Revision = revision;
        }

        public ServerEventAction Action { get; private set; }
        public DateTime Date { get; private set; }
        public long Revision { get; private set; }
    }
}

/*
 * Holds the outcome of fetching events for one server path: either the events with the revision
 * they reach, or an error.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Common.Entities.Events.FileSpace {
    public class FileSpaceEvents {
        public FileSpaceEvents(ServerPath path, long revision, ServerFileSpaceEvent[] events) {
            Guard.NotNull(path, "path");
            Guard.NotNull(events, "events");

            Path = path;
            Events = events;
            Revision = revision;
        }

        /// <summary>
        /// Error result: Events stays null and Revision stays 0, so Error should be checked before
        /// Events is read.
        /// </summary>
        public FileSpaceEvents(ServerPath path, EventRetrievalError error) {
            Guard.NotNull(path, "path");

            Path = path;
            Error = error;
        }

        public ServerPath Path { get; private set; }
        public ServerFileSpaceEvent[] Events { get; private set; }
        public long Revision { get; private set; }
        public EventRetrievalError? Error { get; private set; }
    }
}

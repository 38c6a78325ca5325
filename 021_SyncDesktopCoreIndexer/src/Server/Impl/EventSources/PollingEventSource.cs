/*
 * Fetches events by calling the storage service directly on each GetEvents, with IsReady limiting
 * how often polls should happen. The period defaults to 15 minutes when none is given.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Time;
using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Indexer.Server.Impl.EventSources
{
    public class PollingEventSource : IEventSource
    {
        private static readonly TimeSpan DefaultEventPollingPeriod = TimeSpan.FromMinutes(15);

        private readonly IStorageServiceClient storageServiceClient;
        private readonly ITimeService timeService;
        private readonly TimeSpan eventPollingPeriod;
        private TimeSpan? lastEventPollingTime;

        public PollingEventSource(IStorageServiceClient storageServiceClient, ITimeService timeService, TimeSpan? eventPollingPeriod)
        {
            Guard.NotNull(storageServiceClient, "storageServiceClient");
            Guard.NotNull(timeService, "timeService");

            this.storageServiceClient = storageServiceClient;
            this.timeService = timeService;
            this.eventPollingPeriod = eventPollingPeriod ?? DefaultEventPollingPeriod;
        }

        public bool IsReady 
        { 
            get 
            { 
                // Ready before the first poll, then only once more than the period has passed
                // since the last poll started.
                return !lastEventPollingTime.HasValue || timeService.GetCurrentTime() - lastEventPollingTime.Value > eventPollingPeriod; 
            } 
        }

        public ServerEventsResponse GetEvents(FileSpaceRevision[] fileSpaceRevisions, long organizationRevision, long policyRevision)
        {
            Guard.NotNull(fileSpaceRevisions, "fileSpaceRevisions");

            try
            {
                return storageServiceClient.GetEvents(fileSpaceRevisions, organizationRevision, policyRevision);
            }
            finally
            {
                // Set in finally, so a failed call also waits a full period before the source
                // reports ready again.
                lastEventPollingTime = timeService.GetCurrentTime();
            }
        }

        public void Dispose() { }
    }
}

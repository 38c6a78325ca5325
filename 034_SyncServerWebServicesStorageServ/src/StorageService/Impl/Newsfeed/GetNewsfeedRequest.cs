/*
 * Pages through file-space events. The NewsfeedQuery is turned into a DTO and posted as JSON to
 * "get_newsfeed". The reply, a paged list of event DTOs with a total count, is converted back into
 * QueryResults of ServerFileSpaceEvent.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Newsfeed
{
    using System;
    using System.IO;
    using System.Linq;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.Events.FileSpace;
    using Sync.Common.Entities.Newsfeed;
    using Sync.Common.Entities.Paging;
    using Sync.Server.WebServices.Common.Dto;
    using Sync.Server.WebServices.Common.Dto.Converters;
    using Sync.Server.WebServices.Common.Dto.Newsfeed;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl;

    public class GetNewsfeedRequest : RequestWithToken<QueryResults<ServerFileSpaceEvent>>
    {
        public GetNewsfeedRequest(Uri baseUri, NewsfeedQuery query)
            : base(baseUri)
        {
            // The query is required because WriteRequestBody reads every one of its fields.
            Guard.NotNull(query, "query");
            this.Query = query;
        }

        public NewsfeedQuery Query { get; private set; }

        protected override string ContentType
        {
            get { return "application/json; charset=utf-8"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        protected override Uri GetUri()
        {
            return this.GetUriFromRelative("get_newsfeed");
        }

        protected override QueryResults<ServerFileSpaceEvent> ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            QueryResultsDto<EventDto> queryResultsDto = JsonSerializationHelper.DeserializeFromStream<QueryResultsDto<EventDto>>(responseStream);

            // OfType drops any converted event that is not a ServerFileSpaceEvent. The item array
            // can therefore be shorter than the DTO list, while the server's total count is passed
            // through unchanged.
            return new QueryResults<ServerFileSpaceEvent>(
                queryResultsDto.Items.ToServerEvents(true).OfType<ServerFileSpaceEvent>().ToArray(), queryResultsDto.TotalItemCount);
        }

        protected override void WriteRequestBody(Stream stream)
        {
            // Category, sort field and sort direction go through ToDto converters.
            // FilterByDateStart and FilterByDateEnd map to FilterByDateFrom and FilterByDateTo.
            // Page and search values are copied as they are.
            var queryDto = new NewsfeedQueryDto
            {
                PageNumber = this.Query.PageNumber,
                PageSize = this.Query.PageSize,
                FilterByCategory = this.Query.FilterByCategory.ToDto(),
                SortBy = this.Query.SortBy.ToDto(),
                SortDirection = this.Query.SortDirection.ToDto(),
                FilterByDateFrom = this.Query.FilterByDateStart,
                FilterByDateTo = this.Query.FilterByDateEnd,
                SearchString = this.Query.SearchString
            };

            JsonSerializationHelper.SerializeToStream(stream, queryDto);
        }
    }
}

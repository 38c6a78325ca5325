/*
 * Fetches one page of contacts. The query's page number and size go into the query string, and the
 * JSON page is read with its items left as raw objects. Each item is then turned into a group,
 * mail-contact or user dto according to its "type" field, and that dto is converted into an entity
 * with its permission level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Paging;
using Sync.Common.Utils;
using Sync.Server.WebServices.Common.Dto;
using Sync.Server.WebServices.Common.Dto.Contacts;
using Sync.Server.WebServices.Common.Dto.Converters;
using Sync.Server.WebServices.Common.Dto.Groups;
using Sync.Server.WebServices.Common.Dto.Users;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.ContactService.Impl
{
    /// <summary>
    /// GET contact: one page of the organization's contacts, with the organization revision in X-Revision.
    /// </summary>
    public class GetContactsRequest : RequestWithToken<QueryResults<ContactWithPermissionLevel>>
    {
        public GetContactsRequest(Uri baseUri, ContactQuery query)
            : base(baseUri)
        {
            Guard.NotNull(query, "query");

            Query = query;
        }

        public ContactQuery Query { get; private set; }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override Uri GetUri()
        {
            return GetUriFromRelative(UriPart.Contact);
        }

        protected override List<NameValue> GetQueryStringParameters()
        {
            // Page number and size are sent exactly as the query holds them; no range is checked
            // here.
            return new List<NameValue>
            {
                new NameValue("page_number", Query.PageNumber),
                new NameValue("page_size", Query.PageSize)
            };
        }

        protected override QueryResults<ContactWithPermissionLevel> ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            // Items are read as JObject first because each item's concrete dto type depends on its
            // own "type" value.
            var dto = JsonSerializationHelper.DeserializeFromStream<QueryResultsDto<JObject>>(responseStream);

            // ToArray converts every item immediately rather than on enumeration, so one item that
            // fails to convert makes the whole call throw; the total count passes through
            // unchanged.
            return new QueryResults<ContactWithPermissionLevel>(
                dto.Items.Select(item => ToContactDto(item).ToEntityWithPermissionLevel()).ToArray(), dto.TotalItemCount);
        }

        /// <summary>
        /// Reads the contact into the dto that its "type" names: a group, a mail contact, or else a user.
        /// </summary>
        private static ContactDto ToContactDto(JObject item)
        {
            // The item is written back to JSON text and then parsed again as the chosen dto type.
            string json = item.ToString();

            switch ((string)item["type"])
            {
                case "group":
                    return JsonSerializationHelper.DeserializeFromString<GroupDto>(json);
                case "mail_contact":
                    return JsonSerializationHelper.DeserializeFromString<MailContactDto>(json);
                // A "type" that is missing (the cast then gives null) or that matches neither case
                // is read as a user.
                default:
                    return JsonSerializationHelper.DeserializeFromString<UserDto>(json);
            }
        }
    }
}

/*
 * Sends one POST with a JSON array of delete items (entry type, path and hash) to the "deleted"
 * address and turns the JSON array that comes back into BatchDeleteResult objects. The overrides
 * each supply one part of the exchange: the address, headers, body, and parsing of the reply.
 * Building the instance with the forced flag adds an X-Force-Delete header. The item sequence is
 * only read when the body is written.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Deletion
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;

    using Newtonsoft.Json;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Server.WebServices.Common.Dto.Converters;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    /// <summary>
    /// The request to batch delete items.
    /// </summary>
    public class BatchDeleteRequest : RequestWithToken<BatchDeleteResult[]>
    {
        #region Fields

        /// <summary>
        /// Kept as the caller passed it and enumerated only in WriteRequestBody, so a lazy sequence
        /// is evaluated at that point and any later change to it shows up in the body.
        /// </summary>
        private readonly IEnumerable<BatchDeleteItem> itemsToDelete;

        /// <summary>
        /// Stays false when the two-argument constructor is used, so no force header is sent.
        /// </summary>
        private readonly bool isForced;
        #endregion

        #region Construction

        public BatchDeleteRequest(Uri baseUri, IEnumerable<BatchDeleteItem> itemsToDelete)
            : base(baseUri)
        {
            Guard.NotNull(itemsToDelete, "itemsToDelete");

            this.itemsToDelete = itemsToDelete;
        }

        public BatchDeleteRequest(Uri baseUri, IEnumerable<BatchDeleteItem> itemsToDelete, bool isForced)
            : this(baseUri, itemsToDelete)
        {
            this.isForced = isForced;
        }
        #endregion

        #region Properties

        protected override string ContentType
        {
            get { return "application/json; charset=utf-8"; }
        }

        /// <summary>
        /// Gets the http request method for this request.
        /// </summary>
        protected override RequestMethod Method
        {
            get
            {
                return RequestMethod.Post;
            }
        }

        protected override Uri GetUri()
        {
            return GetUriFromRelative("deleted");
        }

        protected override BatchDeleteResult[] ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            // One result is built per reply element, in the order the server returns them.
            var result = JsonSerializationHelper.DeserializeFromStream<BatchDeleteResultDto[]>(responseStream);
            var returnResults = new BatchDeleteResult[result.Length];

            for (int counter = 0; counter < result.Length; counter++)
            {
                var currentResult = result[counter];

                // The error code is kept only when ErrorStr is non-empty. A reply with an
                // ErrorCode value but an empty ErrorStr counts as success and yields null.
                BatchDeleteErrorCode? batchDeleteErrorCode = null;
                if (!string.IsNullOrEmpty(currentResult.ErrorStr))
                {
                    batchDeleteErrorCode = currentResult.ErrorCode;
                }

                // The path string is wrapped in a ServerPath and the entry type converted back
                // from its DTO form, along with the revision.
                returnResults[counter] = new BatchDeleteResult(new ServerPath(currentResult.Path), currentResult.EntryType.ToEntity(), batchDeleteErrorCode, currentResult.Revision);
            }

            return returnResults;
        }

        protected override void WriteRequestBody(Stream stream)
        {
            var countentList = new List<BatchDeleteItemDto>();

            foreach (var deleteItemInfo in itemsToDelete)
            {
                // Each item's path is sent as text and its hash as the string from
                // FileHash.GetString.
                var item = new BatchDeleteItemDto
                {
                    EntryType = deleteItemInfo.EntryType.ToDto(), 
                    Path = deleteItemInfo.Path.ToString(),
                    Hash = FileHash.GetString(deleteItemInfo.Hash)
                };
                
                countentList.Add(item);
            }

            // Written as a JSON array, so an empty input sequence still produces a valid empty
            // array body.
            JsonSerializationHelper.SerializeToStream(stream, countentList.ToArray());
        }

        protected override WebHeaderCollection GetHeaders()
        {
            var result = base.GetHeaders();

            // The header is added only for forced requests; otherwise the base headers go out
            // unchanged.
            if (this.isForced)
            {
                result.Add("X-Force-Delete", "true");
            }

            return result;
        }
        #endregion
    }
}

/*
 * Per-entry outcome of a batch delete as read from JSON. The raw error text is stored as received,
 * and ErrorCode turns it into an enum only when it is read.
 */
using System;
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class BatchDeleteResultDto
    {
        [JsonProperty(PropertyName = "type")]
        public ServerFileSystemEntryTypeDto EntryType { get; set; }

        public BatchDeleteErrorCode ErrorCode
        {
            get
            {
                BatchDeleteErrorCode result;

                // Parsing ignores letter case. A null or unknown string falls back to
                // UnrecognizedError instead of throwing, so unexpected codes still give a usable
                // value.
                if (!Enum.TryParse(ErrorStr, true, out result))
                {
                    result = BatchDeleteErrorCode.UnrecognizedError;
                }
                return result;
            }
        }

        [JsonProperty(PropertyName = "error")]
        public string ErrorStr { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        /// <summary>
        /// Nullable, so it stays null when the reply carries no revision for the entry.
        /// </summary>
        [JsonProperty(PropertyName = "revision")]
        public long? Revision { get; set; }
    }
}

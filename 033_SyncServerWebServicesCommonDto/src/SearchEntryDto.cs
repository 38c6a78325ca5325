using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto
{
    public class SearchEntryDto : ServerFileSystemEntryDto
    {
        // Offsets and lengths of highlights
        // List< [offset, length]>
        [JsonProperty(PropertyName = "highlighting")]
        public int[][] Highlights { get; set; }
    }
}

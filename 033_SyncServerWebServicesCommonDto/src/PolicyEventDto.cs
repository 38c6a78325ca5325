/*
 * Pairs one policy change with its date, revision and action under snake_case JSON keys, nesting
 * the full PolicyDto under the policy key.
 */
using System;
using Newtonsoft.Json;
using Sync.Common.Dtos.Policies;

namespace Sync.Server.WebServices.Common.Dto
{
    public class PolicyEventDto
    {
        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }

        [JsonProperty(PropertyName = "revision")]
        public long Revision { get; set; }

        [JsonProperty(PropertyName = "action")]
        public ServerEventActionDto Action { get; set; }
        
        [JsonProperty(PropertyName = "policy")]
        public PolicyDto Policy { get; set; }
    }
}

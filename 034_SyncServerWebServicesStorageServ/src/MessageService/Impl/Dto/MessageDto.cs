/*
 * Defines the JSON shape of an outgoing message in snake_case names; Newtonsoft writes the macros
 * dictionary as a JSON object of string pairs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.MessageService.Impl.Dto
{
    public class MessageDto
    {
        [JsonProperty(PropertyName = "recipient_email")]
        public string RecipientEmailAddress { get; set; }

        [JsonProperty(PropertyName = "recipient_display_name")]
        public string RecipientDisplayName { get; set; }

        [JsonProperty(PropertyName = "template_name")]
        public string TemplateName { get; set; }

        [JsonProperty(PropertyName = "macros")]
        public Dictionary<string, string> MacrosDictionary { get; set; }
    }
}

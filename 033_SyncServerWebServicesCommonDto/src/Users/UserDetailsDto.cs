/*
 * Holds two web app intro flags and a features revision number, each nullable and omitted from
 * JSON output when null.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.Users
{
    public class UserDetailsDto
    {
        [JsonProperty(PropertyName = "web_app_office_online_intro_shown", NullValueHandling = NullValueHandling.Ignore)]
        public bool? WebAppOfficeOnlineIntroShown { get; set; }

        [JsonProperty(PropertyName = "web_app_welcome_tour_shown", NullValueHandling = NullValueHandling.Ignore)]
        public bool? WebAppTourShown { get; set; }

        [JsonProperty(PropertyName = "web_app_hot_features_revision_shown", NullValueHandling = NullValueHandling.Ignore)]
        public int? WebAppHotFeaturesRevisionShown { get; set; }
        
        /// <summary>
        /// Creates a shallow copy of the <see cref="UserDetailsDto"/> object.
        /// </summary>
        /// <returns/>
        public UserDetailsDto Clone()
        {
            // All three fields are nullable value types, so this shallow copy shares nothing with
            // the original and each can be changed independently.
            return (UserDetailsDto) MemberwiseClone();
        }
    }
}

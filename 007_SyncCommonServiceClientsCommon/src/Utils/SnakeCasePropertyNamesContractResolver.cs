using Newtonsoft.Json.Serialization;

namespace Sync.Common.ServiceClients.Common.Utils
{
    /// <summary>
    /// Names JSON properties in snake_case (ClientId -> client_id).
    /// </summary>
    public class SnakeCasePropertyNamesContractResolver : DefaultContractResolver
    {
        public SnakeCasePropertyNamesContractResolver()
        {
            NamingStrategy = new SnakeCaseNamingStrategy();
        }
    }
}

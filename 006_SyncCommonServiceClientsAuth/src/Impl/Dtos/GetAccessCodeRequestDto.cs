using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Auth.Impl.Dtos
{
	/// <summary>
	/// Contains GetAccessCode request information
	/// </summary>
	public class GetAccessCodeRequestDto
	{
		/// <summary>
		/// Gets/sets access code expiration period in seconds
		/// </summary>
		[JsonProperty(PropertyName = "expires_in")]
		public long ExpirationPeriod { get; set; }
	}
}

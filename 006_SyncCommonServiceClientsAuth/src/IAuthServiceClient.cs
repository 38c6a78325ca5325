using System.Net;
using System.Threading.Tasks;
using Sync.Common.Entities;
using Sync.Common.ServiceClients.Common;

namespace Sync.Common.ServiceClients.Auth
{
	/// <summary>
	/// Auth service client
	/// </summary>
	public interface IAuthServiceClient : IServiceClientInitializer<ServiceClientConfiguration>
	{
		/// <summary>
		/// Submits Login request to the service
		/// </summary>
		/// <param name="loginRequest">Model of request to login</param>
		/// <returns>Task that provides information on login request</returns>
		Task<LoginResponse> LoginAsync(LoginRequest<NetworkCredential> loginRequest);

		/// <summary>
		/// Submits Login request to the service
		/// </summary>
		/// <param name="loginRequest">Model of request to login</param>
		/// <returns>Task that provides information on login request</returns>
		Task<LoginResponse> LoginAsync(LoginRequest<string> loginRequest);

		/// <summary>
		/// Submits GetAccessCode request to Auth service.
		/// </summary>
		/// <param name="token">Authorization token</param>
		/// <param name="expirationPeriod">Access code expiration period</param>
		/// <returns>Task that provides information access code</returns>
		Task<AccessCode> GetAccessCodeAsync(string token, System.TimeSpan expirationPeriod);
	}
}

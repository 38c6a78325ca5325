using Sync.Common.Contracts;
using Sync.Common.ServiceClients.Auth.Impl.Dtos;

namespace Sync.Common.ServiceClients.Auth.Impl.Dtos
{
	/// <summary>
	/// Extensions of <see cref="LoginRequest{TCredentials}"/>
	/// </summary>
	public static class LoginRequestExtensions
	{
		/// <summary>
		/// Converts <see cref="LoginRequest{TCredentials}"/> to <see cref="LoginRequestDto"/>
		/// </summary>
		/// <param name="request"><see cref="LoginRequest{TCredentials}"/> that should be converted</param>
		/// <returns><see cref="LoginRequestDto"/> instance</returns>
		public static LoginRequestDto ToDto<TCredentials>(this LoginRequest<TCredentials> request) where TCredentials : class
		{
			// The credentials are deliberately left out of the DTO because the client sends them
			// in the Authorization header.
			Guard.NotNull(request, "request");

			return new LoginRequestDto
			       {
			       	TokenExpirationPeriod = (long)request.TokenExpirationPeriod.TotalSeconds,
			       	CreateRenewableToken = request.CreateRenewableToken,
			       	CustomizationID = request.CustomizationID,
			       	ClientID = request.ClientID
			       };
		}
	}
}

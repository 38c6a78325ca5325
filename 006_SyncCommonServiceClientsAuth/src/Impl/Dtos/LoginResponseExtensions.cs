using System;
using Sync.Common.ServiceClients.Auth.Impl.Dtos;
using Sync.Common.Contracts;

namespace Sync.Common.ServiceClients.Auth.Impl.Dtos
{
	/// <summary>
	///  Extensions of <see cref="LoginResponseDto"/>
	/// </summary>
	public static class LoginResponseExtensions
	{
		/// <summary>
		/// Converts <see cref="LoginResponseDto"/> to <see cref="LoginResponse"/> entity
		/// </summary>
		/// <param name="responseDto"><see cref="LoginResponseDto"/> that has to be converted</param>
		/// <returns><see cref="LoginResponse"/> instance</returns>
		public static LoginResponse ToEntity(this LoginResponseDto responseDto)
		{
			Guard.NotNull(responseDto, "responseDto");

			// A null address string or a relative address makes new Uri throw, which faults the
			// login task. TimeSpan.FromSeconds accepts the long value, so 3600 becomes one hour. A
			// null or empty token, or a null identity, is rejected by the LoginResponse
			// constructor.
			return new LoginResponse(responseDto.Token, TimeSpan.FromSeconds(responseDto.TokenExpirationPeriod),
				responseDto.UserIdentity, responseDto.OrganizationID, new Uri(responseDto.MetadataServiceUrl),
				new Uri(responseDto.StorageServiceUrl), new Uri(responseDto.KmsUrl),
				new Uri(responseDto.MessageBusUrl), new Uri(responseDto.DiagnosticServiceUrl),
				new Uri(responseDto.WebAppUrl), new Uri(responseDto.UpdateServiceUrl));
		}
	}
}

using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;

namespace Sync.Common.ServiceClients.Auth
{
	/// <summary>
	/// A model that represents the result of Login request.
	/// </summary>
	public class LoginResponse
	{
		/// <summary>
		/// Constructs an instance of <see cref="LoginResponse"/> class
		/// </summary>
		/// <param name="token">Access (authorization) token.</param>
		/// <param name="tokenExpirationPeriod">Token expiration period</param>
		/// <param name="userIdentity">Data about the user (session owner)</param>
		/// <param name="organizationID">ID of organization the session owner belongs to</param>
		/// <param name="metadataServiceUrl">Url to MetadataService</param>
		/// <param name="storageServiceUrl">Url to StorageService</param>
		/// <param name="kmsUrl">Url to KMS</param>
		/// <param name="messageBusUrl">Url to MessageBus</param>
		/// <param name="diagnosticServiceUrl">Url to DiagnosticService</param>
		/// <param name="webAppUrl">Url to WebApp</param>
		/// <param name="updateServiceUrl">Url to UpdateService</param>
		public LoginResponse(string token, TimeSpan tokenExpirationPeriod, Identity userIdentity, int organizationID, Uri metadataServiceUrl, Uri storageServiceUrl, Uri kmsUrl, Uri messageBusUrl, Uri diagnosticServiceUrl, Uri webAppUrl, Uri updateServiceUrl)
		{
			// Every service address is required, so a response that lacks any one of them fails
			// here instead of producing a partly usable session.
			Guard.NotNullOrEmpty(token, "token");
			Guard.NotNull(userIdentity, "userIdentity");
			Guard.NotNull(metadataServiceUrl, "metadataServiceUrl");
			Guard.NotNull(storageServiceUrl, "storageServiceUrl");
			Guard.NotNull(kmsUrl, "kmsUrl");
			Guard.NotNull(messageBusUrl, "messageBusUrl");
			Guard.NotNull(diagnosticServiceUrl, "diagnosticServiceUrl");
			Guard.NotNull(webAppUrl, "webAppUrl");
			Guard.NotNull(updateServiceUrl, "updateServiceUrl");

			Token = token;
			// The expiration period is not validated, so zero or negative values pass through
			// unchanged.
			TokenExpirationPeriod = tokenExpirationPeriod;
			UserIdentity = userIdentity;
			// OrganizationID is an int and is not checked, so zero is accepted.
			OrganizationID = organizationID;
			// Every address is stored as an absolute Uri built by
			// LoginResponseExtensions.ToEntity. A missing or relative address in the service reply
			// throws there, before this constructor runs.
			MetadataServiceUrl = metadataServiceUrl;
			StorageServiceUrl = storageServiceUrl;
			KmsUrl = kmsUrl;
			MessageBusUrl = messageBusUrl;
			DiagnosticServiceUrl = diagnosticServiceUrl;
			WebAppUrl = webAppUrl;
			UpdateServiceUrl = updateServiceUrl;
		}

		/// <summary>
		/// Access (authorization) token.
		/// </summary>
		public string Token { get; private set; }

		/// <summary>
		/// Token expiration period
		/// </summary>
		public TimeSpan TokenExpirationPeriod { get; private set; }

		/// <summary>
		/// Data about the user (session owner)
		/// </summary>
		public Identity UserIdentity { get; private set; }

		/// <summary>
		/// ID of organization the session owner belongs to
		/// </summary>
		public int OrganizationID { get; private set; }

		/// <summary>
		/// Url to MetadataService
		/// </summary>
		public Uri MetadataServiceUrl { get; private set; }

		/// <summary>
		/// Url to StorageService
		/// </summary>
		public Uri StorageServiceUrl { get; private set; }

		/// <summary>
		/// Url to KMS
		/// </summary>
		public Uri KmsUrl { get; private set; }

		/// <summary>
		/// Url to MessageBus
		/// </summary>
		public Uri MessageBusUrl { get; private set; }

		/// <summary>
		/// Url to Diagnostic service
		/// </summary>
		public Uri DiagnosticServiceUrl { get; private set; }

		/// <summary>
		/// Url to WebApp
		/// </summary>
		public Uri WebAppUrl { get; private set; }

		/// <summary>
		/// Url to UpdateService
		/// </summary>
		public Uri UpdateServiceUrl { get; private set; }
	}
}

/*
 * Runs the pod service clients against the storage server that StorageServerFixture starts once
 * for the whole class. Each test first asks the locator for the user's pod by email, then builds a
 * client on one of the pod's service addresses. Sign-in goes from password to access code, then
 * from code to token, and the metadata client needs that token. Async calls are blocked on with
 * GetAwaiter().GetResult(), which rethrows the service exception itself rather than an
 * AggregateException, so Assert.Throws can match it.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Sync.Common.Entities;
using Sync.Common.Entities.Identities;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Exceptions;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.ServiceClients.Locator.Entities;
using Sync.Common.ServiceClients.Locator.Impl;
using Sync.Common.ServiceClients.Metadata;
using Sync.Common.ServiceClients.Metadata.Impl;
using Sync.Common.ServiceClients.PodAuth;
using Sync.Common.ServiceClients.PodAuth.Impl;
using Sync.Common.ServiceClients.Update;
using Sync.Common.ServiceClients.Update.Impl;
using Xunit;

namespace Sync.Tests.ServiceClients
{
	/// <summary>
	/// The HttpClient-based clients (locator, pod sign-in, metadata) against the storage-server stand-in.
	/// </summary>
	public class PodServiceClientsTests : IClassFixture<StorageServerFixture>
	{
		private const string CustomizationId = "default";
		private const string ClientType = "desktop";
		private const string ClientVersion = "1.0.0";
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

		private readonly StorageServerFixture server;
		/// <summary>
		/// xUnit builds a new instance for each test, so each test signs in and registers under a
		/// fresh client id while the server keeps its state across the class.
		/// </summary>
		private readonly Guid clientId = Guid.NewGuid();

		public PodServiceClientsTests(StorageServerFixture server)
		{
			this.server = server;
		}

		[Fact]
		public void SignIn_LocatorGivesPod_PasswordGivesCode_CodeGivesToken()
		{
			var pod = Locate();
			var podAuth = CreatePodAuthClient(pod);

			var code = podAuth.GetAccessCodeAsync(CreateCodeRequest(StorageServerFixture.UserPassword)).GetAwaiter().GetResult();
			var token = podAuth.GetTokenAsync(new TokenRequest { AccessCode = code.Code, ClientId = clientId, ClientType = ClientType, ClientVersion = ClientVersion }).GetAwaiter().GetResult();

			Assert.False(string.IsNullOrEmpty(code.Code));
			Assert.False(string.IsNullOrEmpty(token.Token));
		}

		[Fact]
		public void SignIn_WrongPassword_AuthenticationException()
		{
			var podAuth = CreatePodAuthClient(Locate());

			// A wrong password fails at the first step, before any code exists, and the exception
			// keeps status 401.
			var error = Assert.Throws<AuthenticationException>(() => podAuth.GetAccessCodeAsync(CreateCodeRequest("wrong password")).GetAwaiter().GetResult());

			Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
		}

		[Fact]
		public void ClientDetails_UnknownClient_NotFound_ThenRegisteredAndUpdated()
		{
			var metadata = CreateMetadataClient(Locate(), SignIn());
			// The id is new to the server, so updating before registering has to fail with
			// NotFound.
			var client = new Client(clientId, ClientType, ClientVersion, "host", "model", "Mac", "14.0");

			var error = Assert.Throws<NotFoundException>(() => metadata.UpdateClientAsync(client).GetAwaiter().GetResult());
			// Registration takes a copy marked ClientCategory.Personal; after it, the same update
			// passes without throwing.
			metadata.RegisterClientAsync(client.CopyWithClientCategory(ClientCategory.Personal)).GetAwaiter().GetResult();
			metadata.UpdateClientAsync(client).GetAwaiter().GetResult();

			Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
		}

		[Fact]
		public void MergedPolicy_ComesWithItsRevision()
		{
			var metadata = CreateMetadataClient(Locate(), SignIn());

			var policy = metadata.GetMergedAdminPolicyAsync(clientId.ToString("D")).GetAwaiter().GetResult();

			Assert.NotNull(policy.Value);
			Assert.True(policy.Revision > 0);
		}

		[Fact]
		public void UpdateManifest_SignedByTheService_IsVerifiedAndRead()
		{
			var pod = Locate();
			// The certificate comes from the server project's keys folder under the repository
			// root and is handed to the update client to check the manifest's signature.
			var certificate = new X509Certificate2(Path.Combine(StorageServerFixture.RepositoryRoot(), "stubs", "StorageServer", "keys", "update-signing.crt"));
			var update = new UpdateServiceClient(new NullRequestLogger());
			// Trimming the trailing slash before adding /v1.0 leaves exactly one slash between the
			// pod address and the version segment.
			update.Initialize(new UpdateServiceClientConfiguration(new Uri(pod.UpdateServiceUrl.AbsoluteUri.TrimEnd('/') + "/v1.0"), Timeout, "Sync-Updater/1.0", new[] { certificate }));

			var manifest = update.GetUpdateManifest(new UpdateManifestsRequestParams("Mac", "14.0", CustomizationId, ClientType, false, 1, clientId, StorageServerFixture.UserEmail, pod.UpdateServiceUrl.AbsoluteUri)).GetAwaiter().GetResult();

			Assert.Equal(CustomizationId, manifest.CustomizationID);
			Assert.NotNull(manifest.LatestProductUpdate);
		}

		private Pod Locate()
		{
			var locator = new LocatorServiceClient(new NullRequestLogger());
			locator.Initialize(new ServiceClientConfiguration(server.BaseUri, Timeout, ClientType + "/" + ClientVersion));

			// The locator answers by customization and email; only the Pod and its service
			// addresses are used.
			return locator.GetLocationByEmailAsync(CustomizationId, StorageServerFixture.UserEmail).GetAwaiter().GetResult().Pod;
		}

		private string SignIn()
		{
			// Locates the pod again and runs both sign-in steps, returning only the token string.
			var podAuth = CreatePodAuthClient(Locate());
			var code = podAuth.GetAccessCodeAsync(CreateCodeRequest(StorageServerFixture.UserPassword)).GetAwaiter().GetResult();

			return podAuth.GetTokenAsync(new TokenRequest { AccessCode = code.Code, ClientId = clientId, ClientType = ClientType, ClientVersion = ClientVersion }).GetAwaiter().GetResult().Token;
		}

		private static IPodAuthServiceClient CreatePodAuthClient(Pod pod)
		{
			var podAuth = new PodAuthServiceClient(new NullRequestLogger());
			podAuth.Initialize(new ServiceClientConfiguration(pod.AuthServiceUrl, Timeout, ClientType + "/" + ClientVersion));
			return podAuth;
		}

		private IMetadataServiceClient CreateMetadataClient(Pod pod, string token)
		{
			var metadata = new MetadataServiceClient(new NullRequestLogger());
			metadata.Initialize(new MetadataServiceClientConfiguration(
				new Uri(pod.MetadataServiceUrl.AbsoluteUri.TrimEnd('/') + "/v4.0/"), Timeout, ClientType + "/" + ClientVersion,
				1, new EmailIdentity(StorageServerFixture.UserEmail), token, clientId.ToString("D")));
			return metadata;
		}

		private AccessCodeRequest<NetworkCredential> CreateCodeRequest(string password)
		{
			// Builds the password step's request; only the password differs between the good and
			// the bad sign-in tests.
			return new AccessCodeRequest<NetworkCredential>
			{
				Credentials = new NetworkCredential(StorageServerFixture.UserEmail, password),
				ClientId = clientId,
				ClientType = ClientType,
				ClientVersion = ClientVersion,
				CustomizationId = CustomizationId,
				TokenExpiresIn = 3600,
				TokenIsRenewable = true,
			};
		}

		/// <summary>
		/// Discards every message, so the clients can be built without a log target.
		/// </summary>
		private sealed class NullRequestLogger : IRequestLogger
		{
			public void Log(string message)
			{
			}
		}
	}
}

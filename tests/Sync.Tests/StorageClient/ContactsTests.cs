/*
 * Tests ContactServiceClient against the storage server from StorageServerFixture, which the class
 * shares. The constructor signs in over plain HTTP: Basic credentials go to v3.0/code, then the
 * code goes as Bearer to v3.0/token. It hands the access token to the token manager, keeps the
 * user's identity, and configures the client with the server address, client info and a one-minute
 * timeout. Both tests compare what the client returns with that identity and with the fixture's
 * one user.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Sync.Common.Entities;
using Sync.Common.Entities.Contacts;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl.Server;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.StorageService.Client.ContactService.Impl;
using Sync.Tests.ServiceClients;
using Xunit;

namespace Sync.Tests.StorageClient
{
	/// <summary>
	/// The contact client against the storage-server stand-in: the signed-in user and the organization's contacts.
	/// </summary>
	public class ContactsTests : IClassFixture<StorageServerFixture>
	{
		private readonly DefaultAuthTokenManager tokenManager = new DefaultAuthTokenManager(TimeSpan.FromDays(1));
		private readonly ContactServiceClient contacts;
		private readonly string identity;

		public ContactsTests(StorageServerFixture server)
		{
			using (var web = new WebClient())
			{
				// The Basic credential is the base64 of email:password in UTF-8.
				web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(StorageServerFixture.UserEmail + ":" + StorageServerFixture.UserPassword));
				string code = (string)JObject.Parse(web.UploadString(new Uri(server.BaseUri, "v3.0/code"), "{}"))["code"];
				// The code replaces the Basic header, so the token request is authorized by the
				// code alone.
				web.Headers[HttpRequestHeader.Authorization] = "Bearer " + code;
				JObject token = JObject.Parse(web.UploadString(new Uri(server.BaseUri, "v3.0/token"), "{}"));
				tokenManager.OnTokenObtained((string)token["access_token"]);
				identity = (string)token["user"]["identity"];
			}

			var configuration = new DefaultServiceClientConfigurationManager();
			configuration
				.SetStorageServiceUri(server.BaseUri)
				.SetClientInfo(new Sync.Common.Entities.Client(Guid.NewGuid(), "desktop", "1.0.0.0", "host", "model", "mac", "10"))
				.SetRequestTimeout(TimeSpan.FromMinutes(1));
			contacts = new ContactServiceClient(tokenManager, configuration, null);
		}

		[Fact]
		public void UserConfigurationIsLoadedFromTheSignedInUser()
		{
			// Credentials are built from the token the manager holds, the one obtained in the
			// constructor.
			var credentials = new TokenCredentials(new AccessToken(tokenManager.CurrentToken));

			UserConfiguration user = new UserConfigurationLoader(contacts).LoadUserConfiguration(credentials, new UnifiedLoginExternalUrls());

			Assert.Equal(identity, user.UserID.ToString());
			Assert.Equal(StorageServerFixture.UserEmail, user.UserName);
			Assert.Equal(1, user.OrganizationId);
			Assert.Equal(ContactType.RegularUser, user.ContactType);
		}

		[Fact]
		public void OrganizationContactsAreReadInPagesWithTheOrganizationRevision()
		{
			var first = contacts.GetContacts(new ContactQuery { PageNumber = 1, PageSize = 500 });
			// With the single user on page one, page two lies past the end and comes back empty
			// instead of failing.
			var second = contacts.GetContacts(new ContactQuery { PageNumber = 2, PageSize = 500 });

			Assert.Equal(identity, first.Data.Items.Single().Contact.Identity.ToString());
			Assert.Equal(ContactType.RegularUser, first.Data.Items.Single().Contact.Type);
			Assert.Equal(1, first.Data.TotalItemCount);
			Assert.Equal(1L, first.Revision.Value);
			Assert.Empty(second.Data.Items);
		}
	}
}

/*
 * Saves a user, a service configuration and speed limits through one ConfigurationManager. A
 * second manager, built over a new repository on the same folder, then loads them back, and the
 * test compares the result field by field, including the token credentials and the client id.
 */
using System;
using System.IO;
using Sync.Common.Entities;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Common.Cryptography.Impl;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl;
using Sync.Desktop.Core.Configuration.Impl.Local;
using Xunit;

namespace Sync.Tests.Configuration
{
    /// <summary>
    /// The configuration manager over the Configuration.db store: what one run saves, the next run reads.
    /// </summary>
    public class LocalConfigurationTests : IDisposable
    {
        /// <summary>
        /// No constructor creates this folder, so Dispose deletes it only if the repository made
        /// it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "config-local-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void SavedConfiguration_IsReadBackByTheNextRun_WithItsTokenCredentials()
        {
            var token = new AccessToken("secret-token", new DateTimeOffset(2026, 12, 1, 10, 0, 0, TimeSpan.Zero), TimeSpan.FromHours(8));
            var user = new UserConfiguration(new GuidIdentity(Guid.NewGuid()), "user@example.com", new TokenCredentials(token), "User", new UnifiedLoginExternalUrls(new[] { new Uri("https://login.example.com/done") }), 1);
            var service = TestConfigurations.Service(new Uri("http://127.0.0.1:1234/"));

            var first = CreateManager();
            first.SetUserConfiguration(user);
            first.SetServiceConfiguration(service);
            first.SetSpeedLimits(new SpeedLimits(1000, 2000));
            // Read right after the saves; the reloaded client id must equal it, so the id is
            // stored rather than made anew on load.
            var clientId = first.CurrentConfiguration.Client.ClientID;

            var next = CreateManager();
            // The second manager sees the earlier values only after LoadLocalConfiguration.
            next.LoadLocalConfiguration();
            var loaded = next.CurrentConfiguration;

            // The token goes through the repository with its SymmetricEncryptor and must come back
            // equal to new credentials built from the same token.
            Assert.Equal(new TokenCredentials(token), loaded.User.Credentials);
            Assert.Equal(user.UserID, loaded.User.UserID);
            Assert.Equal("user@example.com", loaded.User.UserName);
            Assert.Equal(user.UnifiedLoginExternalUrls.Urls, loaded.User.UnifiedLoginExternalUrls.Urls);
            Assert.Equal(clientId, loaded.Client.ClientID);
            // The reloaded client must not be marked as a first run.
            Assert.False(loaded.Client.IsFirstRun);
            Assert.Equal(new SpeedLimits(1000, 2000), loaded.Client.SpeedLimits);
            Assert.Equal("local", loaded.Service.PodId);
            Assert.Equal(service.MessageBusUri, loaded.Service.MessageBusUri);
            Assert.True(next.HasCredentials);
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private ConfigurationManager CreateManager()
        {
            // Each call builds and starts its own repository over the same folder, the way a
            // separate program run would.
            var repository = new LocalConfigurationRepository(new DbConnectionFactory(), new SymmetricEncryptor(new AesAlgorithmFactory()));
            repository.Initialize(folder);
            repository.Start();
            return new ConfigurationManager(repository, new TestConfigurations.DefaultProvider(folder));
        }
    }
}

using System;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Common.Cryptography.Impl;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl;
using Sync.Desktop.Core.Configuration.Impl.Local;

namespace Sync.Tests.Configuration
{
    /// <summary>
    /// What the tests of this folder share: a service configuration and a signed-in user's configuration manager.
    /// </summary>
    internal static class TestConfigurations
    {
        public static ServiceConfiguration Service(Uri root)
        {
            return new ServiceConfiguration("local", root, root, root, root, root, root, root, new Uri("ws://" + root.Authority + "/message_bus"), root);
        }

        /// <summary>A configuration manager whose user is signed in, so that the user's databases go to the data folder.</summary>
        public static ConfigurationManager SignedIn(string dataFolder)
        {
            var manager = new ConfigurationManager(
                new LocalConfigurationRepository(new DbConnectionFactory(), new SymmetricEncryptor(new AesAlgorithmFactory())),
                new DefaultProvider(dataFolder));
            manager.SetUserConfiguration(new UserConfiguration(new GuidIdentity(Guid.NewGuid()), "user@example.com", null, "User", null, 1));
            return manager;
        }

        public sealed class DefaultProvider : IDefaultConfigurationProvider
        {
            private readonly string dataFolder;

            public DefaultProvider(string dataFolder)
            {
                this.dataFolder = dataFolder;
            }

            public DefaultConfiguration GetConfiguration()
            {
                return new DefaultConfiguration(dataFolder, null, true, true);
            }
        }
    }
}

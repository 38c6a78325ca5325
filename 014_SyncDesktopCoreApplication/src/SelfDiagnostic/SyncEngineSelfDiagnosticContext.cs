/*
 * Carries the services that sync engine issues use to build their handlers: the configuration
 * manager, a symmetric encryptor and a sync folder path startup validator. All three are required
 * and checked for null. The properties are set only in the constructor, so a context does not
 * change after it is created.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  public class SyncEngineSelfDiagnosticContext : SelfDiagnosticContext
  {
    public SyncEngineSelfDiagnosticContext(
      IConfigurationManager configurationManager, 
      ISymmetricEncryptor symmetricEncryptor, 
      ISyncFolderPathStartupValidator syncFolderPathStartupValidator)
      : base()
    {
      Guard.NotNull(configurationManager, "configurationManager");
      Guard.NotNull(symmetricEncryptor, "symmetricEncryptor");
      Guard.NotNull(syncFolderPathStartupValidator, "syncFolderPathStartupValidator");

      ConfigurationManager = configurationManager;
      SymmetricEncryptor = symmetricEncryptor;
      SyncFolderPathStartupValidator = syncFolderPathStartupValidator;
    }

    public IConfigurationManager ConfigurationManager { get; private set; }

    public ISymmetricEncryptor SymmetricEncryptor { get; private set; }

    public ISyncFolderPathStartupValidator SyncFolderPathStartupValidator { get; private set; }
  }
}

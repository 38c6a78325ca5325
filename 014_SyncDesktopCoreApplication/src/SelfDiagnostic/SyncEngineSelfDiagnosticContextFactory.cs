/*
 * Creates sync engine diagnostic contexts from three services that are injected once into the
 * factory. Each CreateContext call returns a new SyncEngineSelfDiagnosticContext that shares the
 * same service instances. That is the concrete context type SyncEngineSelfDiagnosticIssue
 * requires. The null checks here mean the context's own checks cannot fail for contexts made by
 * this factory.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  public sealed class SyncEngineSelfDiagnosticContextFactory : ISelfDiagnosticContextFactory
  {
    private readonly IConfigurationManager configurationManager;
    private readonly ISymmetricEncryptor symmetricEncryptor;
    private readonly ISyncFolderPathStartupValidator syncFolderPathStartupValidator;

    public SyncEngineSelfDiagnosticContextFactory(
      IConfigurationManager configurationManager,
      ISymmetricEncryptor symmetricEncryptor,
      ISyncFolderPathStartupValidator syncFolderPathStartupValidator)
    {
      Guard.NotNull(configurationManager, "configurationManager");
      Guard.NotNull(symmetricEncryptor, "symmetricEncryptor");
      Guard.NotNull(syncFolderPathStartupValidator, "syncFolderPathStartupValidator");

      this.configurationManager = configurationManager;
      this.symmetricEncryptor = symmetricEncryptor;
      this.syncFolderPathStartupValidator = syncFolderPathStartupValidator;
    }

    public ISelfDiagnosticContext CreateContext()
    {
      return new SyncEngineSelfDiagnosticContext(configurationManager, symmetricEncryptor, syncFolderPathStartupValidator);
    }
  }
}

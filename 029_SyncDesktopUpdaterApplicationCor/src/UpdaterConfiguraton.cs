/*
 * Holds the updater's settings, all fixed at construction: the accepted server certificates, the
 * customization and OS identifiers, the application type and the folder holding client update
 * records.
 */
using System.Security.Cryptography.X509Certificates;
using Sync.Desktop.Updater.Entities;
using Sync.Common.Contracts;

namespace Sync.Desktop.Updater.Application.Core
{
  public class UpdaterConfiguraton
  {
    /// <summary>
    /// The certificate array must be non-null and both identifiers non-empty; applicationType and
    /// clientUpdateInfoStorage are stored without checks.
    /// </summary>
    public UpdaterConfiguraton (X509Certificate2[] acceptedCertificates, string customizationID, string osType, ApplicationType applicationType, string clientUpdateInfoStorage)
    {
      Guard.NotNull (acceptedCertificates, "acceptedCertificates");
      Guard.NotNullOrEmpty (customizationID, "customizationID");
      Guard.NotNullOrEmpty (osType, "osType");

      ApplicationType = applicationType;
      ClientUpdateInfoStorage = clientUpdateInfoStorage;
      AcceptedCertificates = acceptedCertificates;
      CustomizationID = customizationID;
      OSType = osType;
    }

    public X509Certificate2[] AcceptedCertificates { get; private set; }

    public string CustomizationID { get; private set; }

    public string OSType { get; private set; }

    public ApplicationType ApplicationType { get; private set; }

    public string ClientUpdateInfoStorage { get; private set; }
  }
}

namespace Sync.Desktop.Core.Application.Entities
{
    /// <summary>
    /// Determines what to do when a webcommand is received
    /// </summary>
    public enum WebCommand
    {
        ShowHelp,
        ShowEula,
        ShowOpenSourceNotice,
        ShowPrivacyPolicy,
        ShowFileServerSyncHelp,
        Help,
        EndUserLicenseAgreement,
        OpenSourceNotice,
        PrivacyPolicy
    }
}

using System.IO;

namespace Sync.Desktop.Resources
{
    /// <summary>
    /// Names and texts that the applications share, and the certificate of the update service.
    /// </summary>
    public class CommonResources
    {
        /// <summary>
        /// Logical name of the embedded UpdateServiceCertificate.cer in the assembly.
        /// </summary>
        private const string UpdateServiceCertificateResourceName = "Sync.Desktop.Resources.UpdateServiceCertificate.cer";

        public static string ApplicationName
        {
            get { return "Sync"; }
        }

        public static string ApplicationDisplayName
        {
            get { return "Sync"; }
        }

        public static string SyncFolderName
        {
            get { return "Sync"; }
        }

        public static string DesktopServiceTrayApplicationName
        {
            get { return "SyncDesktopServiceTray"; }
        }

        public static string CopyrightNotice
        {
            get { return "Copyright © Sync"; }
        }

        public static string CustomizationID
        {
            get { return "default"; }
        }

        /// <summary>
        /// The DER encoded certificate of the update service.
        /// </summary>
        public static byte[] UpdateServiceCertificate
        {
            get
            {
                using (var stream = typeof(CommonResources).Assembly.GetManifestResourceStream(UpdateServiceCertificateResourceName))
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}

/*
 * Defines the update manifest document and round-trips it through signed XML. SaveManifest
 * serializes the instance to an XmlDocument and computes an enveloped XML signature over the whole
 * document with the certificate's private key. It then appends the Signature element under the
 * root and writes UTF-8 XML to the caller's stream. LoadManifest parses the stream, requires the
 * signature to verify against one of the accepted certificates and only then deserializes, so an
 * unverified document never becomes an object. Equality and hashing cover the enum, the three
 * strings and the nested update.
 */
using Sync.Common.Contracts;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Sync.Desktop.Updater.Entities
{
	/// <summary>
	/// Describes the application type of the 'thing' that has to be updated with an update
	/// </summary>
	public enum ApplicationType
	{
		/// <summary>
		/// Desktop application
		/// </summary>
		Desktop,

		/// <summary>
		/// FileServer
		/// </summary>
		FileServer,

		/// <summary>
		/// Desktop Service
		/// </summary>
		DesktopService,

		/// <summary>
		/// The main application, which is the desktop application (the same value, so it is written as "Desktop")
		/// </summary>
		MAIN_APP = Desktop
	}

	/// <summary>
	/// Contains information about the manifest.
	/// </summary>
	[XmlRoot(ElementName = "UpdateManifest", Namespace = "", IsNullable = false)]
    public class UpdateManifest
    {
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
		
        /// <summary>
        /// Application Type
        /// </summary>
        [XmlElement(ElementName = "ApplicationType")]
		public ApplicationType ApplicationType {
			get
			{
				// Reading this before any assignment throws InvalidOperationException, because the
				// nullable backing field starts without a value. Serializing, hashing or comparing
				// such a manifest therefore fails.
				return applicationType.Value;
			}
			set	
			{
				applicationType = value;
			}
		}

		private ApplicationType? applicationType;

        /// <summary>
        /// Customization identifier
        /// </summary>
        [XmlElement(ElementName = "CustomizationID")]
        public string CustomizationID { get; set; }

        /// <summary>
        /// Operating System the update is available for
        /// </summary>
        [XmlElement(ElementName = "OSType")]
        public string OSType { get; set; }

        /// <summary>
        /// URL to an additional and localized update info file
        /// </summary>
        [XmlElement(ElementName = "UpdateInfoUrl")]
        public string UpdateInfoUrl { get; set; }

        /// <summary>
        /// The latest version Сontains information about update for current application
        /// </summary>
        [XmlElement(ElementName = "LatestProductUpdate")]
        public ProductUpdate LatestProductUpdate { get; set; }

		#region Equality members

		public static bool operator ==(UpdateManifest left, UpdateManifest right)
		{
			// This is null-aware through object.Equals, the same as in ProductUpdate.
			return Equals(left, right);
		}

		public static bool operator !=(UpdateManifest left, UpdateManifest right)
		{
			return !Equals(left, right);
		}

		public static UpdateManifest LoadManifest(Stream stream, X509Certificate2[] acceptedCertificates)
		{
			Guard.NotNull(stream, "stream");
			Guard.NotNullOrEmpty(acceptedCertificates, "acceptedCertificates");
			var xmlDocument = new XmlDocument();
			// With no resolver, DTDs or external resources referenced by the loaded document are
			// not fetched.
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(stream);

			// Verification runs on the parsed document before deserialization. A failure throws,
			// and no manifest is returned.
			VerifySignature(xmlDocument, acceptedCertificates);
			
			var xmlSerializer = new XmlSerializer(typeof(UpdateManifest));
			// The appended Signature element is not a mapped member, so XmlSerializer skips it as
			// an unknown element.
			return (UpdateManifest)xmlSerializer.Deserialize(new XmlNodeReader(xmlDocument.DocumentElement));
		}

		public void SaveManifest(Stream stream, X509Certificate2 certificate)
		{
			Guard.NotNull(stream, "stream");
			Guard.NotNull(certificate, "certificate");
			// Signing needs the private key, so a certificate that holds only a public key is
			// refused up front.
			Guard.Requires(certificate.HasPrivateKey, "certificate", "certificate.HasPrivateKey == true");

			var xmlDocument = SerializeToXmlDocument();

			var signedXml = new SignedXml(xmlDocument) { SigningKey = certificate.PrivateKey };
			// An empty Uri references the whole document, so every element and value is covered by
			// the digest.
			var reference = new Reference { Uri = String.Empty };

			// The enveloped transform leaves the Signature element itself out of the digest. This
			// is what allows it to be appended inside the signed root below and still verify on
			// load.
			var xsdTransform = new XmlDsigEnvelopedSignatureTransform();
			reference.AddTransform(xsdTransform);

			signedXml.AddReference(reference);

			signedXml.ComputeSignature();

			var xmlDigitalSignature = signedXml.GetXml();

			// ImportNode brings the signature element into this document's ownership so that it
			// can be appended under the root.
			xmlDocument.DocumentElement.AppendChild(xmlDocument.ImportNode(xmlDigitalSignature, true));

			// The declaration written by the StringWriter names utf-16, and dropping it lets the
			// writer emit a declaration that matches the UTF-8 output. The declaration lies
			// outside the root element, so removing it does not touch the signed content.
			if(xmlDocument.FirstChild is XmlDeclaration)
			{
				xmlDocument.RemoveChild(xmlDocument.FirstChild);
			}

			// CloseOutput false leaves the caller's stream open. The indentation added here is
			// whitespace that LoadManifest's XmlDocument discards on load by default, so it does
			// not disturb verification.
			var xmlWriterSettings = new XmlWriterSettings { CloseOutput = false, Indent = true, Encoding = Encoding.UTF8 };

			using(var writer = XmlWriter.Create(stream, xmlWriterSettings))
			{
				xmlDocument.WriteTo(writer);
			}
		}

		public override bool Equals(object obj)
		{
			if(ReferenceEquals(null, obj))
			{
				return false;
			}
			if(ReferenceEquals(this, obj))
			{
				return true;
			}
			if(obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((UpdateManifest)obj);
		}

		public override string ToString()
		{
			return string.Format(@"ApplicationType: {0}, CustomizationID: {1}, OSType: {2}, UpdateInfoUrl: {3}, LatestProductUpdate: {4}", ApplicationType, CustomizationID, OSType, UpdateInfoUrl, LatestProductUpdate);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// The enum's underlying number seeds the hash; for example, FileServer gives 1.
				// The other values are then mixed in with the same multiply-by-397 and XOR steps
				// used in ProductUpdate.
				int result = ((int)ApplicationType);
				result = (result * 397) ^ (CustomizationID != null ? CustomizationID.GetHashCode() : 0);
				result = (result * 397) ^ (OSType != null ? OSType.GetHashCode() : 0);
				result = (result * 397) ^ (UpdateInfoUrl != null ? UpdateInfoUrl.GetHashCode() : 0);
				result = (result * 397) ^ (LatestProductUpdate != null ? LatestProductUpdate.GetHashCode() : 0);
				return result;
			}
		}

		protected bool Equals(UpdateManifest other)
		{
			// The two-argument Equals here is object.Equals, so two null nested updates count as
			// equal; otherwise ProductUpdate's value equality decides.
			return ApplicationType == other.ApplicationType && string.Equals(CustomizationID, other.CustomizationID) && string.Equals(OSType, other.OSType) && string.Equals(UpdateInfoUrl, other.UpdateInfoUrl) && Equals(LatestProductUpdate, other.LatestProductUpdate);
		}

		private static void VerifySignature(XmlDocument xmlDocument, System.Collections.Generic.IEnumerable<X509Certificate2> acceptedCertificates)
		{
			var signedXml = new SignedXml(xmlDocument);

			// GetElementsByTagName matches by name at any depth in document order, so the first
			// element named Signature is the one checked.
			var signatureNodes = xmlDocument.GetElementsByTagName(@"Signature");
			signedXml.LoadXml((XmlElement)signatureNodes[0]); // if chrashed here, signature ist missing

			// Certificates are tried in the given order, and the first whose public key verifies
			// the signature ends the search. If none matches, control falls through to the
			// exception.
			foreach (var acceptedCertificate in acceptedCertificates)
			{
				Logger.Debug(@"Checking signature for certificate with thumbprint '{0}'", acceptedCertificate.Thumbprint);
				if(signedXml.CheckSignature(acceptedCertificate.PublicKey.Key))
				{
					Logger.Debug(@"Signature is valid for certificate with thumbprint '{0}'", acceptedCertificate.Thumbprint);
					return;
				}
			}

			throw new CryptographicException(@"Failed to validate signature of update manifest");
		}

		private XmlDocument SerializeToXmlDocument()
		{
			var stringBuilder = new StringBuilder();
			var xmlSerializer = new XmlSerializer(typeof(UpdateManifest));

			// Serializing to a string and re-parsing it with LoadXml gives a separate document
			// that can be signed without touching this instance.
			using(var writer = new StringWriter(stringBuilder))
			{
				xmlSerializer.Serialize(writer, this);
			}

			var xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(stringBuilder.ToString());

			return xmlDocument;
		}


		#endregion
	}
}

using System;
using System.Collections.Generic;
using Sync.Common.Utils.Cryptography;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices
{
    /// <summary>
    /// Represents state of an ecnryption transform.
    /// </summary>
    public abstract class EncryptedFileTransferState
    {
        /// <summary>
        /// String represents current state version
        /// </summary>
        public abstract string Version { get; }

        /// <summary>
        /// Salt response format string.
        /// </summary>
        protected const string StrSalt = "Salt";

        /// <summary>
        /// Key ID response format string.
        /// </summary>
        protected const string StrKeyID = "KeyID";

        /// <summary>
        /// File total length response format string.
        /// </summary>
        protected const string StrFileTotalLength = "Length";

        /// <summary>
        /// Term separator character.
        /// </summary>
        private const char TermsSeparator = ';';

        /// <summary>
        /// Key-value separator character.
        /// </summary>
        private const char TermPartsSeparator = ':';

        /// <summary>
        /// Crypto transfer parameters (key,IV).
        /// </summary>
        private CryptoTranformSettings settings;

        private byte[] keyMaterial;

        /// <summary>
        /// Gets or sets crypto transfer state and version.
        /// </summary>
        public CryptoTranformSettings CryptoTranformSettingsState
        {
            get
            {
                return this.settings ?? (this.settings = this.GetSettings());
            }

            protected set
            {
                this.settings = value;
            }
        }

        /// <summary>
        /// Gets or sets file commulative offset in bytes (how many bytes passed through the crypto transform).
        /// </summary>
        public virtual long Offset { get; set; }

        /// <summary>
        /// Material for encryption process.
        /// </summary>
        public byte[] KeyMaterial
        {
            get
            {
                return this.keyMaterial;
            }

            set
            {
                keyMaterial = value;

                if (this.settings != null)
                {
                    // Regenerate the settings from the new key material but keep the current IV.
                    var iv = this.settings.InitialVector;
                    this.settings = this.GetSettings();
                    this.settings.InitialVector = iv;
                }
            }
        }

        /// <summary>
        /// Salt for encryption process.
        /// </summary>
        public byte[] Salt { get; protected set; }

        /// <summary>
        /// Total length of encrypted file.
        /// </summary>
        public long TotalLength { get; set; }

        /// <summary>
        /// File key base id for decryption keys.
        /// </summary>
        public string KeyID { get; set; }

        /// <summary>
        /// String version.
        /// </summary>
        /// <returns>State in string.</returns>
        public abstract override string ToString();

        /// <summary>
        /// Creates clone of object. Needed for parallel download.
        /// </summary>
        /// <returns>a clone of state.</returns>
        public abstract EncryptedFileTransferState Copy();

        /// <summary>
        /// Gets format terms dictionary.
        /// </summary>
        protected Dictionary<string, string> FormatTerms { get; private set; }

        /// <summary>
        /// Gets the crypto key ID.
        /// </summary>
        /// <param name="source">State described as a string.</param>
        /// <returns>Key ID of key used for crypting..</returns>
        public static string GetCryptoKeyID(string source)
        {
            return StaticFillFormatTermsDictionary(source)[StrKeyID];
        }

        /// <summary>
        /// Initializes state from provided string.
        /// </summary>
        /// <param name="source">The source.</param>
        public void InitializeFromString(string source)
        {
            this.FormatTerms = this.FillFormatTermsDictionary(source);
            this.CryptoTranformSettingsState = new CryptoTranformSettings(this.FormatTerms[CryptoTranformSettings.InitialVectorStr]);
            this.Salt = this.FormatTerms[StrSalt].GetByteFromHex();
            this.KeyID = this.FormatTerms[StrKeyID];
            this.TotalLength = Convert.ToInt64(this.FormatTerms[StrFileTotalLength]);
            InitializeSpecificParameters();
        }

        /// <summary>
        /// Retreive needed state parameters.
        /// </summary>
        protected abstract void InitializeSpecificParameters();

        /// <summary>
        /// Get cloned settings
        /// </summary>
        /// <returns>crypto transform settings object</returns>
        protected abstract CryptoTranformSettings GetSettings();

        /// <summary>
        /// Transforms string to dictionary.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <returns>Generated dictionary.</returns>
        private static Dictionary<string, string> StaticFillFormatTermsDictionary(string source)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            var terms = new List<string>(source.Split(TermsSeparator));
            foreach (var term in terms)
            {
                var termParts = term.Split(TermPartsSeparator);
                dictionary.Add(termParts[0], termParts[1]);
            }

            return dictionary;
        }

        /// <summary>
        /// Fills the dictionary with formatTerms.
        /// </summary>
        /// <param name="source">Source string.</param>
        /// <returns>Generated dictionary.</returns>
        private Dictionary<string, string> FillFormatTermsDictionary(string source)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            var formatTerms = new List<string>(source.Split(TermsSeparator));
            foreach (var formatTerm in formatTerms)
            {
                var formatTermParts = formatTerm.Split(TermPartsSeparator);
                dictionary.Add(formatTermParts[0], formatTermParts[1]);
            }

            return dictionary;
        }
    }
}

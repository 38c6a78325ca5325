using System;
using Sync.Common.Utils.Cryptography;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices.Impl
{
    /// <summary>
    /// Defines file transfer state for CryptoTransfers.
    /// </summary>
    public class RijndaelEncryptedFileTransferState : EncryptedFileTransferState
    {
        /// <summary>
        /// Offset response format string.
        /// </summary>
        private const string StrOffset = "Offset";

        /// <summary>
        /// Initializes a new instance of the <see cref="RijndaelEncryptedFileTransferState" /> class.
        /// </summary>
        /// <param name="keyMaterial">Key material.</param>
        /// <param name="salt">Salt.</param>
        /// <param name="offset">Offset.</param>
        public RijndaelEncryptedFileTransferState(byte[] keyMaterial, byte[] salt, long offset)
        {
            this.Salt = salt;
            this.Offset = offset;
            this.KeyMaterial = keyMaterial;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RijndaelEncryptedFileTransferState" /> class.
        /// </summary>
        /// <param name="state">Segregated state.</param>
        /// <param name="offset">Offset.</param>
        public RijndaelEncryptedFileTransferState(CryptoTranformSettings state, long offset)
        {
            this.CryptoTranformSettingsState = state;
            this.Offset = offset;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RijndaelEncryptedFileTransferState" /> class.
        /// </summary>
        /// <param name="state">Segregated state.</param>
        /// <param name="offset">Offset.</param>
        /// <param name="salt">Salt.</param>
        public RijndaelEncryptedFileTransferState(CryptoTranformSettings state, byte[] salt, long offset)
        {
            this.Salt = salt;
            this.CryptoTranformSettingsState = state;
            this.Offset = offset;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RijndaelEncryptedFileTransferState" /> class.
        /// </summary>
        /// <param name="initialString">The initial string.</param>
        public RijndaelEncryptedFileTransferState(string initialString)
        {
            this.InitializeFromString(initialString);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RijndaelEncryptedFileTransferState" /> class.
        /// </summary>
        /// <param name="initialString">The initial string.</param>
        /// <param name="keyMaterial">Key material.</param>
        public RijndaelEncryptedFileTransferState(string initialString, byte[] keyMaterial)
        {
            this.InitializeFromString(initialString);
            this.KeyMaterial = keyMaterial;
        }

        /// <summary>
        /// String representing state version
        /// </summary>
        public override string Version 
        { 
            get 
            { 
                return "1"; 
            }
        }

        /// <summary>
        /// Gets or sets offset in bytes.
        /// </summary>
        public sealed override long Offset { get; set; }

        /// <summary>
        /// Prints state to string.
        /// </summary>
        /// <returns><see cref="string"/>Containing value of all state options.</returns>
        public override string ToString()
        {
            return string.Format("Salt:{0};KeyID:{1};{2};Offset:{3};Length:{4}", BitConverter.ToString(this.Salt).Replace("-", string.Empty), this.KeyID, this.CryptoTranformSettingsState, this.Offset, this.TotalLength);
        }

        /// <summary>
        /// Creates complete copy of state object.
        /// </summary>
        /// <returns>copied object.</returns>
        public override EncryptedFileTransferState Copy()
        {
            return new RijndaelEncryptedFileTransferState(this.ToString());
        }

        /// <summary>
        /// Obtain unshared fields from format terms
        /// </summary>
        protected override void InitializeSpecificParameters()
        {
            this.Offset = Convert.ToInt64(FormatTerms[StrOffset]);
        }

        /// <summary>
        /// Get cloned settings
        /// </summary>
        /// <returns>Cloned settings</returns>
        protected override CryptoTranformSettings GetSettings()
        {
            return OpenSslKeyInitVectorHelper.GetKeyAndInitialVector(this.KeyMaterial, this.Salt);
        }
    }
}

using System;
using Sync.Common.Utils.Cryptography;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices
{
    /// <summary>
    /// Used to handle cryptographic parameters.
    /// </summary>
    public class CryptoTranformSettings
    {
        /// <summary>
        /// Initial vector for initial state of crypto transform.
        /// </summary>
        public const string InitialVectorStr = "InitialVector";

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoTranformSettings" /> class.
        /// </summary>
        public CryptoTranformSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoTranformSettings" /> class.
        /// </summary>
        /// <param name="hexIv">The hexadecimal iv.</param>
        public CryptoTranformSettings(string hexIv)
        {
            if (hexIv.IndexOf(InitialVectorStr) != -1)
            {
                this.InitialVector = hexIv.Split(':')[1].GetByteFromHex();
            }
            else
            {
                this.InitialVector = hexIv.GetByteFromHex();
            }
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public byte[] Key { get; set; }

        /// <summary>
        /// Gets or sets the initial vector.
        /// </summary>
        /// <value>
        /// The initial vector.
        /// </value>
        public byte[] InitialVector { get; set; }

        /// <summary>
        /// Return a string with IV.
        /// </summary>
        /// <returns>Sting with IV.</returns>
        public override string ToString()
        {
            return string.Format("InitialVector:{0}", BitConverter.ToString(this.InitialVector).Replace("-", string.Empty));
        }
    }
}

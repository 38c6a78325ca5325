using System.Security.Cryptography;
using Sync.Common.Utils.Cryptography;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices.Impl
{
    /// <summary>
    /// Generates key and IV from key material using OpenSSL algorithm.
    /// </summary>
    public class OpenSslKeyInitVectorHelper
    {
        /// <summary>
        /// Provides key and IV for Rijndael algorithm using the keyMaterial and salt.
        /// </summary>
        /// <param name="data">Key material.</param>
        /// <param name="salt">Salt.</param>
        /// <returns>encryption parameters.</returns>
        public static CryptoTranformSettings GetKeyAndInitialVector(byte[] data, byte[] salt)
        {
            var concatedArray = data.ConcatByteArrays(salt);
            
            var d1 = GetNextD(concatedArray, null);
            var d2 = GetNextD(concatedArray, d1);
            var d3 = GetNextD(concatedArray, d2);

            return new CryptoTranformSettings() { Key = d1.ConcatByteArrays(d2), InitialVector = d3 };
        }

        private static byte[] GetNextD(byte[] dataSalt, byte[] previosD)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(previosD == null ? dataSalt : previosD.ConcatByteArrays(dataSalt));
            }
        }
    }
}

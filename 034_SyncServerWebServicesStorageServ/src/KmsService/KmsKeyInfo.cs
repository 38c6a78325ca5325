/*
 * Holds a key's id, version and raw material. ToString writes them as label:value pairs ending in
 * semicolons, such as ID:k1;Version:2;Material: followed by the material in hex and a final
 * semicolon.
 */
using Sync.Common.Utils.Cryptography;

namespace Sync.Server.WebServices.StorageService.Client.KmsService
{
    public class KmsKeyInfo
    {
        private const string StrID = "ID";
        private const string StrVersion = "Version";
        private const string StrKeyMaterial = "Material";

        public KmsKeyInfo(string id, string version, byte[] material)
        {
            ID = id;
            Version = version;
            KeyMaterial = material;
        }

        public string ID { get; private set; }
        public string Version { get; private set; }
        public byte[] KeyMaterial { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}:{1};{2}:{3};{4}:{5};", StrID, ID, StrVersion, Version, StrKeyMaterial,
                                 ByteArrayHelper.HexEncode(KeyMaterial));
        }
    }
}

/*
 * Immutable pair that GetLatestInstaller sends as the client_type and customization_id query
 * values.
 */
namespace Sync.Common.ServiceClients.Update
{
    public class UpdateInstallersRequestParams
    {
        public UpdateInstallersRequestParams(string clientType, string сustomizationID)
        {
            ClientType = clientType;
            СustomizationID = сustomizationID;
        }

        public string ClientType { get; private set; }

        public string СustomizationID { get; private set; }
    }
}

namespace Sync.Server.WebServices.StorageService.Client.ContactService
{
    /// <summary>
    /// What the service tells about the signed-in user.
    /// </summary>
    public class UserInfo
    {
        public UserInfo(string defaultKeyID)
        {
            DefaultKeyID = defaultKeyID;
        }

        /// <summary>
        /// The id of the key that the user's uploads are encrypted with.
        /// </summary>
        public string DefaultKeyID { get; private set; }
    }
}

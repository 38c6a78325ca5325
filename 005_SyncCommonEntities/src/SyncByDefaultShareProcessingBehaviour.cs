namespace Sync.Common.Entities
{
	public enum SyncByDefaultShareProcessingBehaviour
	{
		Use,
		Ignore
	}
}

namespace Sync.Common.Entities
{
	public enum SyncByDefaultShareProcessingBehaviour
	{
		Use,
		Ignore,

		// Other names the callers use
		UseSyncByDefaultSettingOfShare = Use,
		UseApplicationSettings = Ignore
	}
}

using Sync.Desktop.Core.Items.Activities;

namespace Sync.Desktop.Core.Items.Dto
{
	/// <summary>Represents <see cref="IItemActivityHandler"/>'s specific DTO class.</summary>
    public class ItemActivityHandlerDto
    {
		/// <summary>Indicates whether current activity is running.</summary>
        public bool IsRunning { get; set; }

		/// <summary>Indicates <see cref="ItemActivityState"/>. Has value only when <see cref="IsRunning"/> true.</summary>
        public ItemActivityState? State { get; set; }

		/// <summary>Indicates type of executing activity. Has value only when <see cref="IsRunning"/> true.</summary>
        public ItemActivityType? ActivityType { get; set; }
	}
}

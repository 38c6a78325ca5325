/*
 * Holds the welcome-tour warning text, formatted once with the application display name when the
 * class's static fields are initialized.
 */
using Sync.Desktop.Resources;

namespace Sync.Desktop.Common.UI.Setup
{
	public static class WelcomeTourMessages
	{
		public static readonly string ConfigurationInvalidMessage = string.Format(
			@"Some default {0} settings cannot be applied. If you close the tour, you have to start it from the beginning next time. Do you want to continue or close?", CommonResources.ApplicationDisplayName);
	}
}

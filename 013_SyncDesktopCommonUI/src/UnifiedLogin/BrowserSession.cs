namespace Sync.Desktop.Common.UI.UnifiedLogin
{
	/// <summary>
	/// One browsing session of the login view: the view starts a fresh web view for each new session.
	/// </summary>
	public sealed class BrowserSession
	{
	}
}

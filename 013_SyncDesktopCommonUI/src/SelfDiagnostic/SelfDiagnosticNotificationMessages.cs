/*
 * Builds the recovery notice shown after self-diagnostics; more than one fixed issue gives plural
 * wording, while one or zero gives "a technical issue".
 */
namespace Sync.Desktop.Common.UI.SelfDiagnostic
{
	public static class SelfDiagnosticNotificationMessages
	{
		public static string GetMessage(SelfDiagnosticCompletedNotification notification)
		{
			string issues = notification.FixedIssueIds.Count > 1 ? "technical issues" : "a technical issue";

			return "Application has been recovered from " + issues + ". It will take some time to update sync status of your files. Please be patient.";
		}
	}
}

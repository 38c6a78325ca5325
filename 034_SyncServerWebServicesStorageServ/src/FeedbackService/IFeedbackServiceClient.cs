/*
 * Enums describing where feedback comes from, what kind it is and its sentiment, plus a contract
 * for posting a Feedback object. Every enum member carries a StringValue attribute that gives it a
 * text form.
 */
using Sync.Common.Utils.Attributes;
using Sync.Server.WebServices.StorageService.Client.Common;

namespace Sync.Server.WebServices.StorageService.Client.FeedbackService
{
    public enum FeedbackSource
    {
        /// <summary>
        /// The attribute text can differ from the member name: IOSApp pairs with "Sync-iOSApp", and
        /// each source adds a "Sync-" prefix.
        /// </summary>
        [StringValue("Sync-WebApp")]
        WebApp,
        [StringValue("Sync-WindowsApp")]
        WindowsApp,
        [StringValue("Sync-MacOSXApp")]
        MacOSXApp,
        [StringValue("Sync-iOSApp")]
        IOSApp,
        [StringValue("Sync-AndroidApp")]
        AndroidApp,
        [StringValue("Sync-BlackBerryApp")]
        BlackBerryApp,
        [StringValue("Sync-OfficePlugin")]
        OfficePlugin,
        [StringValue("Sync-OutlookPlugin")]
        OutlookPlugin
    }

    public enum FeedbackType
    {
        /// <summary>
        /// The text contains a space ("No Choice"), so matching on the member name will not match
        /// the attribute text.
        /// </summary>
        [StringValue("No Choice")]
        NoChoice,
        [StringValue("Bug Report")]
        BugReport,
        [StringValue("Suggestion")]
        Suggestion,
        [StringValue("Praise")]
        Praise
    }

    public enum FeedbackSentiment
    {
        [StringValue("Neutral")]
        Neutral,
        [StringValue("Happy")]
        Happy,
        [StringValue("Sad")]
        Sad
    }

    public interface IFeedbackServiceClient
    {
        ServerResponse PostFeedback(Feedback feedback);
    }
}

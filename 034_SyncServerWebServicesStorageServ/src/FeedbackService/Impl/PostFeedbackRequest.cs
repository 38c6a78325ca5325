/*
 * Turns a Feedback into multipart form items and sends them to the "feedback" endpoint through
 * MultiPartFormRequest. The item list is built once in the constructor and handed to the base
 * through Items.
 */
using System.Collections.Generic;
using Sync.Common.Utils.Extensions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.FeedbackService.Impl
{
    public class PostFeedbackRequest : MultiPartFormRequest
    {
        private readonly IEnumerable<MultiPartFormRequestItem> parameters;

        public PostFeedbackRequest(System.Uri baseUri, Feedback feedback)
            : base(baseUri)
        {
            // Built eagerly, so the attachment streams are captured here by reference and only
            // read later, when the base writes the form.
            parameters = GetRequestParameters(feedback);
        }

        protected override IEnumerable<MultiPartFormRequestItem> Items
        {
            get { return parameters; }
        }

        protected override System.Uri GetUri()
        {
            return GetUriFromRelative("feedback");
        }

        private static IEnumerable<MultiPartFormRequestItem> GetRequestParameters(Feedback feedback)
        {
            // Every request carries these six text fields in this order, and each enum value is
            // sent as its GetStringValue text.
            var items = new List<MultiPartFormRequestItem>
                           {
                               new MultiPartFormRequestStringItem("feedback_text",feedback.Text),
                               new MultiPartFormRequestStringItem("contact_email",feedback.ContactEmail),
                               new MultiPartFormRequestStringItem("feedback_source",feedback.Source.GetStringValue()),
                               new MultiPartFormRequestStringItem("feedback_type",feedback.Type.GetStringValue()),
                               new MultiPartFormRequestStringItem("category", feedback.Category.GetStringValue()),
                               new MultiPartFormRequestStringItem("sentiment", feedback.Sentiment.GetStringValue())
                           };

            // Each attachment adds one more part, all under the field name "file"; three
            // attachments give nine items in total, and none leaves just the six text fields.
            foreach (var attachment in feedback.Attachments)
            {
                items.Add(new MultiPartFormRequestFileItem("file", attachment.FileName, attachment.FileStream));
            }
            return items;
        }
    }
}

/*
 * Holds one immutable feedback submission: text, contact, enum classifications and file
 * attachments. The constructor turns null text into an empty string and null attachments into an
 * empty array, so later readers can skip null checks. ToString builds a one-line summary in which
 * attachments show only their file names.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sync.Server.WebServices.StorageService.Client.FeedbackService
{
    public class Feedback
    {
        public Feedback(string text, string contactEmail, FeedbackSource source, FeedbackSource category, FeedbackType type, FeedbackSentiment sentiment, IEnumerable<Attachment> attachments)
        {
            Text = text ?? string.Empty;
            // Unlike Text, ContactEmail is stored as given and may be null.
            ContactEmail = contactEmail;
            Source = source;
            Category = category;
            Type = type;
            Sentiment = sentiment;
            // ToArray reads the sequence once and keeps a snapshot, so changes to the caller's
            // collection afterwards are not seen.
            Attachments = attachments != null ? attachments.ToArray() : new Attachment[] { };
        }

        public string Text { get; private set; }

        public string ContactEmail { get; private set; }

        public FeedbackSource Source { get; private set; }

        public FeedbackSource Category { get; private set; }

        public FeedbackType Type { get; private set; }

        public FeedbackSentiment Sentiment { get; private set; }

        public Attachment[] Attachments { get; private set; }

        public override string ToString()
        {
            // Join calls each Attachment's ToString; files "a.txt" and "b.png" give "[a.txt,
            // b.png]", and no attachments give "[]".
            string attachments = "[" + string.Join(", ", Attachments.AsEnumerable()) + "]";
            return
                $"Text: {Text}, ContactEmail: {ContactEmail}, Source: {Source}, Category: {Category}," +
                $" Type: {Type}, Sentiment: {Sentiment}, Attachments: {attachments}";
        }

        /// <summary>
        /// Pairs a file name with an open stream; this class neither reads nor disposes the stream.
        /// </summary>
        public class Attachment
        {
            public Attachment(string fileName, Stream fileStream)
            {
                FileName = fileName;
                FileStream = fileStream;
            }

            public string FileName { get; private set; }

            public Stream FileStream { get; private set; }

            public override string ToString()
            {
                return FileName;
            }
        }
    }
}

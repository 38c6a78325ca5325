/*
 * Carries the recipient, template name and macro values that SendMessageRequest turns into its
 * JSON body.
 */
using System.Collections.Generic;

namespace Sync.Server.WebServices.StorageService.Client.MessageService
{
    public class MessageInfo
    {
        public MessageInfo(string recipientEmail, string recipientDisplayName, string templateName, Dictionary<string, string> macrosDictionary)
        {
            RecipientEmail = recipientEmail;
            RecipientDisplayName = recipientDisplayName;
            TemplateName = templateName;
            // Stored by reference, so changes the caller makes before the body is written still
            // appear in the sent JSON.
            MacrosDictionary = macrosDictionary;
        }

        public string RecipientEmail { get; private set; }
        public string RecipientDisplayName { get; private set; }
        public string TemplateName { get; private set; }
        public Dictionary<string, string> MacrosDictionary { get; private set; }
    }
}

/*
 * Builds web URLs in three ways: for item commands on a server path, with an optional file space
 * that defaults to null; for the feedback form, given its source; and for general web commands.
 */
using System;
using Sync.Desktop.Core.Application.Entities;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Application
{
    public interface IWebCommandManager
    {
        Uri GetItemCommandUrl(ItemCommand command, ServerPath path, ServerPath fileSpace = null);

        Uri GetShowFeedbackFormCommandUrl(string feedbackSource);

        Uri GetWebCommandUrl(WebCommand command);
    }
}

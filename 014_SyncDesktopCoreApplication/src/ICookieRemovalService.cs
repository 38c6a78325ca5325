/*
 * Removes cookies for each Uri in a sequence that is passed in one call.
 */
using System;
using System.Collections.Generic;

namespace Sync.Desktop.Core.Application
{
    public interface ICookieRemovalService
    {
        void RemoveCookiesForUrls(IEnumerable<Uri> uris);
    }
}

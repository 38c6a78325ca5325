/*
 * Supplies the login page Uri, with an optional login hint, and the expected redirect Uri.
 */
using System;

namespace Sync.Desktop.Core.Application
{
    public interface IUnifiedLoginSettingsProvider
    {
        Uri GetLoginPageUri(string loginHint = null);

        Uri GetExpectedRedirectUri();
    }
}

/*
 * Logs a user out locally by asking the cookie removal service to delete cookies for the user's
 * unified login external URLs.
 */
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Application.Impl
{
    public class LogoutService : ILogoutService
    {
        private readonly ICookieRemovalService cookieRemovalService;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public LogoutService(ICookieRemovalService cookieRemovalService)
        {
            Guard.NotNull(cookieRemovalService, "cookieRemovalService");
            
            this.cookieRemovalService = cookieRemovalService;
        }

        public void LogoutUserLocally(UserConfiguration user, string applicationAppDataFolderPath)
        {
            Guard.NotNull(user, "user");

            // With no URL list in the configuration, the method only logs at Info level and
            // returns without removing any cookies.
            if (user.UnifiedLoginExternalUrls == null)
            {
                Logger.Info("Unified login external uris list not set in configuration");
                return;
            }

            cookieRemovalService.RemoveCookiesForUrls(user.UnifiedLoginExternalUrls.Urls);
        }
    }
}

/*
 * Picks the icon shown for a login error. Authorization and partial authorization failures share
 * one icon, and generic or unlisted errors fall back to the generic icon.
 */
using AppKit;
using Sync.Desktop.Common.UI.UnifiedLogin;

namespace Sync.Desktop.Mac.UnifiedLogin
{
    internal static class UnifiedLoginErrorHelper
    {
        public static NSImage ErrorDisplayImage(this LoginViewError loginError)
        {
            switch (loginError)
            {
                case LoginViewError.PresenceConnectionError:
                    return TrayCommonResources.IcPresenceError;
                case LoginViewError.GenericError:
                    return TrayCommonResources.IcGenericError;
                case LoginViewError.AuthorizationError:
                case LoginViewError.PartialAuthorizationFailed:
                    return TrayCommonResources.IcAutorizationError;
                default:
                    return TrayCommonResources.IcGenericError;
            }
        }
    }
}

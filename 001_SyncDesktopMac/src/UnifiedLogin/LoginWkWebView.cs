/*
 * Web view for the login page that suppresses context menus except on editable text. A menu is
 * allowed only when it contains WebKit's Paste item.
 */
using System;
using WebKit;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Sync.Desktop.Mac.UnifiedLogin
{
	[Register ("LoginWkWebView")]
	public class LoginWkWebView : WKWebView
	{
	    public LoginWkWebView (NSCoder coder) : base (coder)
		{
		}

		public LoginWkWebView (CGRect frame, WKWebViewConfiguration configuration) : base (frame, configuration)
		{
		}

	    protected internal LoginWkWebView(IntPtr handle) : base(handle)
	    {
	    }

	    protected LoginWkWebView(NSObjectFlag t) : base(t)
	    {
	    }

	    public override void WillOpenMenu(NSMenu menu, NSEvent theEvent)
	    {
	        if (!IsTextElementMenu(menu))
	        {
                menu.CancelTrackingWithoutAnimation();
            }
	    }

	    /// <summary>
	    /// One Paste item is enough; an empty menu returns false and is cancelled.
	    /// </summary>
	    private bool IsTextElementMenu(NSMenu menu)
	    {
	        foreach (var menuItem in menu.ItemArray())
	        {
	            if (menuItem.Identifier == "WKMenuItemIdentifierPaste")
	            {
	                return true;
	            }
	        }

	        return false;
	    }
    }
}

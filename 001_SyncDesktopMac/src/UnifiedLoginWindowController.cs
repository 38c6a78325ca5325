/*
 * Runs the web-based login window. It loads the login page into a LoginViewController and inspects
 * each navigation URI, and when a URI under the configured redirect base carries both an access
 * code and a pod id, it calls the login service. Shared flags record a pending new-window request,
 * whether an access code has arrived, whether the retry view is showing and whether login
 * succeeded, and they keep late WebKit callbacks from overwriting the screen. AwakeFromNib creates
 * the web view controller and starts loading. ShowUnifiedLoginWindow hooks window closing, so that
 * closing without a successful login shuts the application down.
 */
namespace Sync.Desktop.Mac {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Threading;
	using System.Threading.Tasks;
	using AppKit;
	using Foundation;
	using NLog;
	using WebKit;
	using Sync.Common.Contracts;
	using Sync.Desktop.Common.UI;
	using Sync.Desktop.Common.UI.CurrentUserInfoProvider;
	using Sync.Desktop.Common.UI.UnifiedLogin;
	using Sync.Desktop.Core.Application;
	using Sync.Desktop.Mac.UnifiedLogin;
	using Sync.Desktop.Resources;
	using System.Net;

	[Register("UnifiedLoginWindowController")]
	public partial class UnifiedLoginWindowController : NSWindowController {

		static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		static readonly TimeSpan LoginPageViewRequestTimeout = TimeSpan.FromSeconds(5);

		/// <summary>
		/// Every URI seen before the access code arrives is recorded here, and the list is passed
		/// to the login service as the external URLs of this attempt. Each page load starts a new
		/// list.
		/// </summary>
		readonly IApplicationLoginService applicationLoginService;
		readonly IUnifiedLoginSettingsProvider unifiedLoginSettingsProvider;
		readonly ICurrentUserInfoProvider currentUserInfoProvider;
		readonly Uri unifiedLoginRedirectUri;
		readonly bool isPerformingRelogin;
		readonly IApplicationShutdownManager applicationShutdownManager;

		List<Uri> redirectedUris;
		LoginViewController loginViewController;

		bool newViewRequested = false;
		bool accessCodeReceived = false;
		bool loginWasSuccessful = false;
		bool isRetryViewVisible = false;

		#region Constructors

		// Called when created from unmanaged code
		public UnifiedLoginWindowController(IntPtr handle) : base(handle) {
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public UnifiedLoginWindowController(NSCoder coder) : base(coder) {
		}

		public UnifiedLoginWindowController(IUnifiedLoginSettingsProvider unifiedLoginSettingsProvider,
			ICurrentUserInfoProvider currentUserInfoProvider, IApplicationLoginService applicationLoginService,
			IApplicationShutdownManager applicationShutdownManager)
			: base("UnifiedLoginWindow") {
			Guard.NotNull(applicationLoginService, nameof(applicationLoginService));
			Guard.NotNull(unifiedLoginSettingsProvider, nameof(unifiedLoginSettingsProvider));
			Guard.NotNull(currentUserInfoProvider, nameof(currentUserInfoProvider));
			Guard.NotNull(applicationShutdownManager, nameof(applicationShutdownManager));

			this.applicationLoginService = applicationLoginService;
			this.unifiedLoginSettingsProvider = unifiedLoginSettingsProvider;
			this.applicationShutdownManager = applicationShutdownManager;
			this.currentUserInfoProvider = currentUserInfoProvider;
			unifiedLoginRedirectUri = unifiedLoginSettingsProvider.GetExpectedRedirectUri();
			// A user already being known at construction marks this as a relogin. LoginAsync
			// passes the negation of this flag to the login service.
			isPerformingRelogin = currentUserInfoProvider.CurrentUserInfo != null;
		}

		public bool IsPerformingRelogin {
			get { return isPerformingRelogin; }
		}

		public new UnifiedLoginWindow Window {
			get { return (UnifiedLoginWindow)base.Window; }
		}

		#endregion


		#region Control Setup

		public override void AwakeFromNib() {
			base.AwakeFromNib();
			Window.Title = CommonResources.ApplicationDisplayName;

			loadingTextLabel.AttributedStringValue = new NSAttributedString("Loading...", LoginViewStylingHelper.GetLoadingTextAttributes());

			loginViewController = new LoginViewController(this);

			// The controller must exist before InitiateLoginPageLoad, because that method
			// navigates it and changes the visibility of its view.
			Window.ContentView.AddSubview(loginViewController.View);

			InitiateLoginPageLoad();
		}

		public void ShowUnifiedLoginWindow() {
			Window.WillClose += OnWindowWillClose;

			ShowWindow(this);
		}

		public void CloseLoginWindow() {
			Window.Close();
		}

		public void RegisterNewViewRequest() {
			newViewRequested = true;
		}

		/// <summary>
		/// Runs on the UI thread and converts the error code to NSUrlError. Cancellation only logs,
		/// leaving the screen as it is. Errors after the access code has arrived, or while the
		/// retry view is already showing, are ignored, so that a failing subresource neither hides
		/// a login in progress nor replaces the first error message.
		/// </summary>
		public void ProcessNavigationError(NSError error) {
			UIThreadHelper.EnsureRunningOnUIThread();

			// As we are using NSError based codes from foundation for WkWebView the integers 
			// obtained from the NSError also maps to foundation.
			// Simple convert to NSUrlError and work with it. That way we do not have to 
			// create a map stretching from Int32 to NSUrlError being Int64 in the end.

			var nsUrlErrorCode = (NSUrlError) Convert.ToInt32(error.Code);
			if (nsUrlErrorCode == NSUrlError.Cancelled) {
				Logger.Warn("WkWebView reported request cancellation");
                return;
			}

			if (accessCodeReceived || isRetryViewVisible) {
				// If access code has been received, we dont have to show login failed controls
				// Don't show error message, if already retry message is displayed
				return;
			}
			Logger.Error("An error occurred while performing login {0}", error);
			SetProgressVisibility(false);
			SetWebViewVisibility(false);
			SetLoginErrorViewSettings(nsUrlErrorCode.ToLoginViewError());
			SetRetryVisibility(true);
		}

		public void ProcessResponseErrorCode(HttpStatusCode errorCode) {
			UIThreadHelper.EnsureRunningOnUIThread();
			if (!accessCodeReceived && !isRetryViewVisible) {
				Logger.Error("{0} error code received from server", errorCode);
				SetProgressVisibility(false);
				SetWebViewVisibility(false);
				SetLoginErrorViewSettings(errorCode.ToLoginViewError());
				SetRetryVisibility(true);
			}
		}

		public void FinishedWebPageLoad() {
			SetWebViewVisibility(true);
			SetProgressVisibility(false);
		}

		/// <summary>
		/// Returns true when the URI was consumed here, meaning it was sent to the system browser,
		/// refused as non-web, or recognised as the login redirect. It returns false when no action
		/// was taken.
		/// </summary>
		public bool ProcessRedirectUri(Uri redirectUri) {
			// Its needed to ensure that we run on UI thread, because we are subscribed to NavigationRequested().
			// But by default NavigationRequested is called by the thread where source lives.
			// To invoke form UI thread we need to execute DecidePolicy() from main dispatch queue.
			UIThreadHelper.EnsureRunningOnUIThread();

			// The flag set by LoginViewUIDelegate covers exactly one URI and is cleared first. The
			// URI is opened with /usr/bin/open only if IsWebUri accepts it.
			if (newViewRequested) {
				newViewRequested = false;
				if (!IsWebUri(redirectUri)) {
					Logger.Warn("Not opening {0} in a new window, only http and https addresses are opened", redirectUri);
					return true;
				}
				try {
					var uriArgument = redirectUri.AbsoluteUri;
					using (Process.Start("/usr/bin/open", "\"" + uriArgument + "\"")) {
					}
				}
				catch (Exception e) {
					Logger.Warn(e, "An error occurred while creating a new window to display {0}", redirectUri);
				}
				return true;
			}

			// If already received access code, do not process intercept uri navigation request
			if (!accessCodeReceived) {
				redirectedUris.Add(redirectUri);

				// If the redirect is missing either parameter, the error view is shown, and
				// accessCodeReceived stays false so that a retry can try again.
				if (IsExpectedUri(redirectUri)) {
					var response = UnifiedLoginResponse.Parse(redirectUri);

					if (String.IsNullOrEmpty(response.AccessCode) || String.IsNullOrEmpty(response.PodId)) {
						Logger.Error($"Cannot find expected accesscode and pod_id parameters in Redirect URI: '{redirectUri}'.");
						SetProgressVisibility(false);
						SetWebViewVisibility(false);
						SetLoginErrorViewSettings(LoginViewError.LoginError);
						SetRetryVisibility(true);
						return true;
					}

					// The flag is set before the asynchronous login starts, so that later
					// navigation callbacks stop recording URIs and stop showing error views. The
					// continuation only logs a faulted login task.
					accessCodeReceived = true;
					LoginAsync(response.PodId, response.AccessCode).ContinueWith(t => {
						Logger.Error(t.Exception, "Login task failed");
					}, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Puts the screen into its loading state, resets the URI list and the access-code flag,
		/// and then asks for the login page for the current user name. The name is null when no
		/// user is known. SetRetryVisibility(false) comes before SetProgressVisibility(true),
		/// because the first call shows the progress bar without starting its animation.
		/// </summary>
		void InitiateLoginPageLoad() {
			SetRetryVisibility(false);
			SetWebViewVisibility(false);
			SetProgressVisibility(true);
			redirectedUris = new List<Uri>();

			var loginPageUrl =
				NSUrl.FromString(
                    unifiedLoginSettingsProvider.GetLoginPageUri(currentUserInfoProvider.CurrentUserInfo?.UserName).ToString());

			accessCodeReceived = false;
			loginViewController.NavigateToUrl(loginPageUrl);
		}

		void OnStartedProvisionalLoad(object sender, WebFrameEventArgs e) {
			SetRetryVisibility(false);
			SetWebViewVisibility(false);
			SetProgressVisibility(true);
		}

		/// <summary>
		/// The handler unsubscribes itself. Closing the window before a login succeeds shuts the
		/// application down.
		/// </summary>
		void OnWindowWillClose(object sender, EventArgs e) {
			Window.WillClose -= OnWindowWillClose;

			if (!loginWasSuccessful) {
				Logger.Info("As login window was closed without login, shutting down the application");
				applicationShutdownManager.Shutdown();
			}
		}

		#endregion

		#region UI State Mgmt Helper

		void SetProgressVisibility(bool isVisible) {
			if (isVisible) {
				loadingProgressBar.StartAnimation(this);
			} else {
				loadingProgressBar.StopAnimation(this);
			}

			loadingProgressBar.Hidden = !isVisible;
			loadingTextLabel.Hidden = !isVisible;
		}

		void SetWebViewVisibility(bool isVisible) {
			loginViewController.View.Hidden = !isVisible;
		}

		/// <summary>
		/// The progress controls are shown or hidden as the opposite of the error controls, and the
		/// flag records the state that the navigation handlers check. Hiding the retry view also
		/// clears its message, help text and image.
		/// </summary>
		void SetRetryVisibility(bool isVisible) {
			isRetryViewVisible = isVisible;

			retryLoginButton.Hidden = !isVisible;
			loginErrorImage.Hidden = !isVisible;
			loginErrorMessage.Hidden = !isVisible;
			loginErrorHelp.Hidden = !isVisible;

			loadingProgressBar.Hidden = isVisible;
			loadingTextLabel.Hidden = isVisible;

			if (!isVisible) {
				SetLoginErrorViewSettings(null);
			}
		}

		/// <summary>
		/// A null value resets both labels to empty strings and the image to an empty NSImage.
		/// </summary>
		void SetLoginErrorViewSettings(LoginViewError? loginViewError) {
			if (loginViewError != null) {
				loginErrorMessage.AttributedStringValue = new NSAttributedString(loginViewError.Value.GetMessage(),
					LoginViewStylingHelper.GetLoginErrorTextAttributes());
				loginErrorHelp.AttributedStringValue = new NSAttributedString(loginViewError.Value.GetHelpMessage(),
					LoginViewStylingHelper.GetLoginErrorHelpTextAttributes());
				loginErrorImage.Image = loginViewError.Value.ErrorDisplayImage();
			} else {
				loginErrorMessage.AttributedStringValue = new NSAttributedString(string.Empty);
				loginErrorHelp.AttributedStringValue = new NSAttributedString(string.Empty);
				loginErrorImage.Image = new NSImage();
			}
		}

		#endregion

		/// <summary>
		/// The continuation runs on the captured UI synchronization context, so the UI-thread check
		/// comes first. On success only loginWasSuccessful is set. A faulted task shows
		/// UnexpectedError, a failed result is mapped through LoginError.ToLoginViewError, and an
		/// exception while handling the result shows LoginError. Every failure ends with the retry
		/// view showing.
		/// </summary>
		Task LoginAsync(string podId, string accessCode, CancellationToken cancellationToken = default(CancellationToken)) {
			UIThreadHelper.EnsureRunningOnUIThread();

			SetRetryVisibility(false);
			SetWebViewVisibility(false);
			SetProgressVisibility(true);

			var podCredential = Sync.Desktop.Core.Configuration.PodConfigurationKey.ByPodId(podId);
			var accessCodeCredential = new Core.Configuration.OneTimeAccessCodeCredentials(accessCode);

			return applicationLoginService.LoginAsync(
					podCredential,
					accessCodeCredential,
					!isPerformingRelogin,
					new Core.Configuration.UnifiedLoginExternalUrls(redirectedUris),
					cancellationToken)
				.ContinueWith(t => {
					try {
						if (t.IsFaulted) {
							Logger.Error(t.Exception.GetBaseException(), "Login task failed");
							SetLoginErrorViewSettings(LoginViewError.UnexpectedError);
							SetRetryVisibility(true);
							return;
						}

						var loginResult = t.Result;

						if (loginResult.IsSuccess) {
							loginWasSuccessful = true;
							return;
						}

						Logger.Error("Login was unsuccessful. Login result is {0}", loginResult.Error);

						var loginViewError = loginResult.Error.ToLoginViewError();
						SetLoginErrorViewSettings(loginViewError);
						SetRetryVisibility(true);
					} catch (Exception e) {
						Logger.Error(e, "An error occured while login");
						SetLoginErrorViewSettings(LoginViewError.LoginError);
						SetRetryVisibility(true);
						return;
					}
				}, cancellationToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}

		bool IsExpectedUri(Uri uri) {
			return unifiedLoginRedirectUri.IsBaseOf(uri);
		}

		/// <summary>
		/// Returns false for null, relative, and non-http or non-https URIs.
		/// </summary>
		static bool IsWebUri(Uri uri) {
			return uri != null && uri.IsAbsoluteUri
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		/// <summary>
		/// Assigns a new BrowserSession to the web view controller before reloading the login page
		/// from the start.
		/// </summary>
		partial void retryLogin(NSObject sender) {
			loginViewController.Session = new BrowserSession();
			InitiateLoginPageLoad();

			SetRetryVisibility(false);
		}
	}
}

/*
 * Tests the tray's login, bandwidth and unlink windows by building their controllers directly with
 * small recording or fixed-answer implementations of their dependencies. The start-up test runs
 * the program itself as a mono process. OnUiThread is the shared way into AppKit: it lazily starts
 * one background thread that initializes NSApplication and UIThreadHelper and then keeps running
 * modal loops. Each call queues its work on that thread and waits for it. RunUntil, which the menu
 * and settings tests also use, starts a process, collects both of its output streams, and lets a
 * callback decide the process's end once an expected line is seen.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Sync.Common.Entities;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Common.UI.ClientConfigurationAdapter;
using Sync.Desktop.Common.UI.CurrentUserInfoProvider;
using Sync.Desktop.Common.UI.Dialogs;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Mac;
using Sync.Tests.ServiceClients;
using Sync.Tests.SyncJobs;
using Xunit;

namespace Sync.Tests.Tray
{
	/// <summary>
	/// The tray application's jobs through its own controllers on the Xamarin.Mac stand-in; the start runs the program
	/// itself against the storage-server stand-in.
	/// </summary>
	[Collection("Tray main loop")]
	public class TrayTests : IClassFixture<StorageServerFixture>
	{
		// the program beside the tests, with the files its build puts beside it
		private static readonly string TrayProgram = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sync.Desktop.Mac.exe");

		private readonly StorageServerFixture server;

		public TrayTests(StorageServerFixture server)
		{
			this.server = server;
		}

		[Fact]
		public void Start_NoStoredCredentials_SignsInOnWebPageRegistersAndWaitsForSetup()
		{
			// The folder is only named here, not created, so it is deleted only if the program
			// made it.
			string folder = Path.Combine(Path.GetTempPath(), "Sync.Tests.Tray-" + Guid.NewGuid().ToString("N"));
			// RunTrayUntil's callback answers false, so the program is killed once this line is
			// seen or a minute passes.
			string log = RunTrayUntil(folder, "Substate: WaitingForSyncFolderSettings", TimeSpan.FromSeconds(60));
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}

			// Each line is checked on its own with Contains, so the order of the states in the log
			// is not checked.
			Assert.Contains("State: Registering, Substate: LoadingLocalConfiguration", log);
			Assert.Contains("State: Registering, Substate: WaitingForCredentials", log);
			Assert.Contains("Preparing to show login window", log);
			Assert.Contains("Logging in (credential type: OneTimeAccessCodeCredentials)", log);
			Assert.Contains("State: Registering, Substate: RegisteringClient", log);
			Assert.Contains("State: Setup, Substate: WaitingForSyncFolderSettings", log);
		}

		[Fact]
		public void BandwidthTab_LimitUploadChosen_SavesLimitsInBytesPerSecond()
		{
			// This test initializes AppKit on the test thread itself rather than going through
			// OnUiThread.
			NSApplication.Init();
			var adapter = new RecordingClientConfigurationAdapter();
			var controller = new BandWidthTabViewController(adapter);
			Assert.NotNull(controller.View); // loads the view: the limits are read

			Outlet<NSButton>(controller, "limitUploadRadio").State = NSCellStateValue.On;
			Outlet<NSTextField>(controller, "uploadRateValue").StringValue = "250";
			controller.SaveChanges();

			// The 250 typed becomes 250000 in the first SpeedLimits argument, a factor of 1000,
			// and the second argument is 0.
			Assert.Equal(new SpeedLimits(250000, 0), adapter.Saved);
		}

		[Fact]
		public void LoginWindow_RedirectWithAccessCode_LogsInWithCodeAndPod()
		{
			var loginService = new RecordingLoginService();
			var redirect = new Uri("http://127.0.0.1:1/signin/done/");

			bool handled = OnUiThread(() =>
			{
				var controller = new UnifiedLoginWindowController(new LoginSettings(redirect), new NoUser(), loginService, new NoShutdown());
				Assert.NotNull(controller.Window);
				// A URI other than the expected redirect must not be handled. The redirect
				// carrying accesscode and pod_id must be handled.
				Assert.False(controller.ProcessRedirectUri(new Uri("http://127.0.0.1:1/signin?client_id=sync")));
				return controller.ProcessRedirectUri(new Uri(redirect, "?accesscode=CODE1&pod_id=local"));
			});

			Assert.True(handled);
			// The casts also check the concrete types: a different key or credential type throws
			// InvalidCastException.
			Assert.Equal("local", ((PodConfigurationByIdKey)loginService.Pod).PodId);
			Assert.Equal("CODE1", ((OneTimeAccessCodeCredentials)loginService.Credentials).AccessCode);
			Assert.True(loginService.IsSetupInProgress);
		}

		[Fact]
		public void LoginWindow_RedirectWithoutAccessCode_IsRefusedWithoutLogin()
		{
			var loginService = new RecordingLoginService();
			var redirect = new Uri("http://127.0.0.1:1/signin/done/");

			// the web view's navigation is cancelled and the sign-in error is shown, with a retry
			string shown = OnUiThread(() =>
			{
				var controller = new UnifiedLoginWindowController(new LoginSettings(redirect), new NoUser(), loginService, new NoShutdown());
				Assert.NotNull(controller.Window);
				// A matching redirect without accesscode still counts as handled, but it must show
				// the retry button instead of logging in.
				Assert.True(controller.ProcessRedirectUri(new Uri(redirect, "?pod_id=local")));
				Assert.False(Outlet<NSButton>(controller, "retryLoginButton").Hidden);
				return Outlet<NSTextField>(controller, "loginErrorMessage").StringValue;
			});

			Assert.Equal("Unknown error", shown); // the message of LoginViewError.LoginError
			// Null shows that no credentials reached LoginAsync.
			Assert.Null(loginService.Credentials);
		}

		[Fact]
		public void LoginWindow_PageConnectionRefused_ShowsTheConnectionError()
		{
			// the login page's address is a port where nothing listens
			var controller = OnUiThread(() =>
			{
				// Without a page argument, LoginSettings supplies its default page, the one the
				// comment above describes.
				var c = new UnifiedLoginWindowController(new LoginSettings(new Uri("http://127.0.0.1:1/signin/done/")), new NoUser(), new RecordingLoginService(), new NoShutdown());
				Assert.NotNull(c.Window);
				return c;
			});

			// SyncCore.Eventually is passed 30 and polls until the retry button shows. Each poll
			// hops to the UI thread.
			Assert.True(SyncCore.Eventually(() => OnUiThread(() => !Outlet<NSButton>(controller, "retryLoginButton").Hidden), 30));
			Assert.Equal("No connection detected", OnUiThread(() => Outlet<NSTextField>(controller, "loginErrorMessage").StringValue));
			Assert.Equal("Please check your internet connection and try again", OnUiThread(() => Outlet<NSTextField>(controller, "loginErrorHelp").StringValue));
		}

		[Fact]
		public void LoginWindow_PageNeverAnswers_ShowsTheErrorAfterTheFiveSecondTimeout()
		{
			// the login page's server takes the connection and never answers
			var page = new TcpListener(IPAddress.Loopback, 0);
			page.Start();
			try
			{
				var controller = OnUiThread(() =>
				{
					// The page URI uses the listener's actual port, which is read from
					// LocalEndpoint after Start.
					var c = new UnifiedLoginWindowController(new LoginSettings(new Uri("http://127.0.0.1:1/signin/done/"), new Uri("http://127.0.0.1:" + ((IPEndPoint)page.LocalEndpoint).Port + "/signin")), new NoUser(), new RecordingLoginService(), new NoShutdown());
					Assert.NotNull(c.Window);
					return c;
				});

				Assert.True(SyncCore.Eventually(() => OnUiThread(() => !Outlet<NSButton>(controller, "retryLoginButton").Hidden), 30));
				Assert.Equal("An error occured while login", OnUiThread(() => Outlet<NSTextField>(controller, "loginErrorMessage").StringValue));
			}
			finally
			{
				// Stopped in finally, so the port is released even when an assertion fails.
				page.Stop();
			}
		}

		[Fact]
		public void UnlinkWindow_KeepLocalDataChosen_UnlinksKeepingLocalData()
		{
			var unlinker = new RecordingUnlinker();

			// Reading Window is all that happens here. The unlinker call is awaited on the test
			// thread below, and NoDialogs returns null for any dialog the controller shows.
			OnUiThread(() => new UnlinkWindowController(unlinker, new NoDialogs(), new NoShutdown(), true).Window);

			// Either unlink method sets Called. The wait returns false if neither ran within 30
			// seconds.
			Assert.True(unlinker.Called.Wait(TimeSpan.FromSeconds(30)));
			Assert.Equal("keep local data", unlinker.Choice);
		}

		// The tray's UI thread: the stand-in's main thread, which UIThreadHelper takes once for the whole process. It runs the
		// stand-in's main loop, so what the tray queues for the main thread runs there too.
		internal static T OnUiThread<T>(Func<T> action)
		{
			// Blocks until the UI thread is ready; the first call starts it through the Lazy.
			UiThread.Value.Wait();
			var result = default(T);
			Exception error = null;
			var done = new ManualResetEventSlim();
			// The new NSObject only queues the block. The result and any exception come back
			// through the captured locals, and done signals that the block has finished.
			new global::Foundation.NSObject().BeginInvokeOnMainThread(() =>
			{
				try
				{
					result = action();
				}
				catch (Exception e)
				{
					error = e;
				}
				done.Set();
			});
			// The result of this 30-second wait is not checked. If the action is still running
			// when the wait ends, the method goes on with result still default(T).
			done.Wait(TimeSpan.FromSeconds(30));
			if (error != null)
			{
				// An exception from the UI thread is rethrown here as the inner exception of an
				// AggregateException.
				throw new AggregateException(error);
			}
			return result;
		}

		/// <summary>
		/// Lazy runs this factory once per process, so every test class shares one UI thread. The
		/// returned event is set once the thread is ready.
		/// </summary>
		private static readonly Lazy<ManualResetEventSlim> UiThread = new Lazy<ManualResetEventSlim>(() =>
		{
			var started = new ManualResetEventSlim();
			var thread = new Thread(() =>
			{
				NSApplication.Init();
				UIThreadHelper.InitializeWithCurrentThreadAndContext();
				started.Set();
				// Each pass runs a modal loop on a new empty window, and that loop also runs the
				// blocks queued for the main thread. When a loop returns or throws, the exception
				// goes to standard error and a new loop starts.
				while (true)
				{
					try
					{
						NSApplication.SharedApplication.RunModalForWindow(new NSWindow());
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
			}) { IsBackground = true };
			thread.Start();
			return started;
		});

		private string RunTrayUntil(string folder, string expectedLine, TimeSpan timeout)
		{
			string p = server.BaseUri.ToString().TrimEnd('/');
			// The same argument form as the hand-off run, with the storage server's address as the
			// locator and login base, and without a Unity configuration or a TCP port.
			var arguments = string.Format(
				"\"{0}\" /LocatorServiceBaseUri:{1} /ApplicationFolderPath:\"{2}/app\" /SyncFolderPath:\"{2}/Sync\" /ClientUpdateInfosStoragePath:\"{2}/clients\" " +
				"/UnifiedLoginPageUri:{1}/signin /UnifiedLoginRedirectUri:{1}/signin/done/ /UnifiedLoginClientId:sync-desktop /EnableSingleInstanceMode:false",
				TrayProgram, p, folder);
			var startInfo = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			// Names a host.log file inside the same folder.
			startInfo.EnvironmentVariables["SYNC_HOST_LOG"] = Path.Combine(folder, "host.log");
			return RunUntil(startInfo, expectedLine, timeout, process => false);
		}

		/// <summary>
		/// Runs a program until it writes <paramref name="expectedLine"/> (or the timeout passes), then hands it to
		/// <paramref name="afterSeen"/>; a program still running unless that answers true is killed. Returns its output.
		/// </summary>
		internal static string RunUntil(ProcessStartInfo startInfo, string expectedLine, TimeSpan timeout, Func<Process, bool> afterSeen)
		{
			var output = new StringBuilder();
			var seen = new ManualResetEventSlim();
			using (var process = new Process { StartInfo = startInfo })
			{
				// One handler serves both streams, so the output interleaves stdout and stderr in
				// arrival order. The null Data that ends a stream is appended as an empty line.
				DataReceivedEventHandler onLine = (s, e) =>
				{
					// The handlers run on other threads while the final read happens on this one,
					// so both share the lock on output.
					lock (output)
					{
						output.AppendLine(e.Data);
					}
					if (e.Data != null && e.Data.Contains(expectedLine))
					{
						seen.Set();
					}
				};
				process.OutputDataReceived += onLine;
				process.ErrorDataReceived += onLine;
				process.Start();
				// The handlers are attached before Start and reading begins right after it, so no
				// early line is missed.
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				// The result of Wait is ignored. On timeout, the method goes on to the callback
				// just as if the line had been seen.
				seen.Wait(timeout);
				// The callback runs first, and the program is killed only if the callback answered
				// false and the program has not exited.
				if (!afterSeen(process) && !process.HasExited)
				{
					process.Kill();
				}
				// Gives the program up to 10 seconds to exit before the Process is disposed.
				process.WaitForExit(10000);
			}
			lock (output)
			{
				return output.ToString();
			}
		}

		private static T Outlet<T>(object controller, string name)
		{
			return (T)controller.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
		}

		private sealed class RecordingLoginService : IApplicationLoginService
		{
			public PodConfigurationKey Pod { get; private set; }
			public Credentials Credentials { get; private set; }
			public bool IsSetupInProgress { get; private set; }

			public Task<ApplicationLoginResult> LoginAsync(PodConfigurationKey podConfigurationKey, Credentials credentials, bool isSetupInProgress, UnifiedLoginExternalUrls unifiedLoginExternalUrls, CancellationToken cancellationToken = default(CancellationToken))
			{
				Pod = podConfigurationKey;
				Credentials = credentials;
				IsSetupInProgress = isSetupInProgress;
				// Records the arguments and returns a task that never completes, so the login
				// stays pending.
				return new TaskCompletionSource<ApplicationLoginResult>().Task;
			}
		}

		private sealed class RecordingUnlinker : IUnlinkerWithLocalDataRemoval
		{
			public event EventHandler ApplicationStopRequested;

			public ManualResetEventSlim Called { get; } = new ManualResetEventSlim();
			public string Choice { get; private set; }

			public void UnlinkAndKeepLocalData()
			{
				Choice = "keep local data";
				Called.Set();
			}

			public void UnlinkAndRemoveLocalData()
			{
				Choice = "remove local data";
				Called.Set();
			}
		}

		private sealed class NoDialogs : IDialogManager
		{
			public ButtonTypes? ShowDialog(string message, DialogType dialogType, string title = null, ButtonTypes buttonTypes = ButtonTypes.Ok, ButtonTypes enabledButtons = ButtonTypes.Ok, ButtonTypes defaultButton = ButtonTypes.Ok)
			{
				// Returns null for any dialog it is shown.
				return null;
			}
		}

		private sealed class LoginSettings : IUnifiedLoginSettingsProvider
		{
			private readonly Uri redirect;
			private readonly Uri page;

			public LoginSettings(Uri redirect, Uri page = null)
			{
				this.redirect = redirect;
				// A null page falls back to the default page on port 1 of the loopback address,
				// which the connection-refused test relies on.
				this.page = page ?? new Uri("http://127.0.0.1:1/signin");
			}

			public Uri GetLoginPageUri(string loginHint = null)
			{
				return page;
			}

			public Uri GetExpectedRedirectUri()
			{
				return redirect;
			}
		}

		private sealed class NoUser : ICurrentUserInfoProvider
		{
			public CurrentUserInfo CurrentUserInfo
			{
				// No signed-in user: always null.
				get { return null; }
			}
		}

		private sealed class NoShutdown : IApplicationShutdownManager
		{
			public bool IsShutdownRequested
			{
				get { return false; }
			}

			public bool Shutdown()
			{
				// Reports that no shutdown is requested and declines every shutdown. Restart
				// throws NotSupportedException if any path reaches it.
				return false;
			}

			public ApplicationRestartResult Restart(ApplicationRestartMode? applicationRestartMode = null)
			{
				throw new NotSupportedException();
			}
		}

		private sealed class RecordingClientConfigurationAdapter : IClientConfigurationAdapter
		{
			public SpeedLimits Saved { get; private set; }

			public SpeedLimits GetSpeedLimits()
			{
				// This value is what the bandwidth tab reads when its view loads. Only
				// SetSpeedLimits records anything.
				return SpeedLimits.Default;
			}

			public void SetSpeedLimits(SpeedLimits speedLimits)
			{
				Saved = speedLimits;
			}
		}
	}
}

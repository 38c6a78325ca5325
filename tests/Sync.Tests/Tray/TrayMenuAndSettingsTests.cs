/*
 * Runs one tray controller for the whole class through the RunningTray fixture. The fixture adds
 * an NLog target, starts a storage server fixture, builds the container with arguments under a
 * temp root, runs the controller on the shared UI thread, and clicks through the setup wizard
 * until sync is enabled. The tests then act on that tray: they read its collected log lines, send
 * its status-bar menu items' actions, find the controller of the modal window, and set private
 * outlets by reflection. They poll with WaitFor until a condition holds or sixty seconds pass.
 * Because the fixture is shared, a test sees the state that earlier tests leave behind, such as
 * pause state or an open settings window. The hand-off test instead starts the program as a
 * separate mono process with its own container configuration.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using Foundation;
using Microsoft.Practices.Unity;
using NLog;
using NLog.Config;
using NLog.Targets;
using ObjCRuntime;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Mac;
using Sync.Desktop.Mac.Setup;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Common.Commands;
using Sync.Tests.ServiceClients;
using Xunit;
using TopLevelFoldersName = Sync.Common.Entities.FileSystem.TopLevelFoldersName;

namespace Sync.Tests.Tray
{
	/// <summary>
	/// The tray's menu, setup wizard, settings window and first start: the tray's own controller from its own container on
	/// the Xamarin.Mac stand-in's main loop, signed in to the storage-server stand-in and set up through the wizard as a new
	/// user (one tray for the class); the update hand-off at start runs the program itself.
	/// </summary>
	[Collection("Tray main loop")]
	public class TrayMenuAndSettingsTests : IClassFixture<TrayMenuAndSettingsTests.RunningTray>
	{
		/// <summary>
		/// One limit for every wait in this class: WaitFor gives up after it, and the hand-off run
		/// waits this long for its expected line.
		/// </summary>
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
		private readonly RunningTray tray;

		public TrayMenuAndSettingsTests(RunningTray tray)
		{
			this.tray = tray;
		}

		[Fact]
		public void FirstStart_OpensTheSyncFolderOnceRunningAndShowsNoRecoveryNotice()
		{
			// the wizard's last step opens the folder, and so do the first-run actions once the application runs
			Assert.True(WaitFor(() => tray.LogLines().Count(line => line == "Opening SyncFolder.") == 2));
			Assert.DoesNotContain("Trying to open sync folder in not application running state.", tray.LogLines());
			// No delivered user notification may remain. This is the check for the recovery notice
			// named in the test.
			Assert.Empty(NSUserNotificationCenter.DefaultUserNotificationCenter.DeliveredNotifications);
		}

		[Fact]
		public void PauseSyncingMenuItem_PausesThenResumes_TitleAndStatusFollow()
		{
			var pauseResume = tray.MenuItem("Pause syncing");
			Assert.True(pauseResume.Enabled);

			tray.Click(pauseResume);
			// All three conditions must hold in the same poll: the substate, the item's new title,
			// and the status item's tooltip.
			Assert.True(WaitFor(() => tray.ApplicationService.StateInfo.Substate == ApplicationSubstate.SyncDisabled
				&& pauseResume.Title == "Resume syncing" && tray.Status.ToolTip == "Paused"));

			tray.Click(pauseResume);
			Assert.True(WaitFor(() => tray.ApplicationService.StateInfo.Substate == ApplicationSubstate.SyncEnabled
				&& pauseResume.Title == "Pause syncing" && tray.Status.ToolTip != "Paused"));
			// After the pause and resume round trip, the item must be enabled again.
			Assert.True(pauseResume.Enabled);
		}

		[Fact]
		public void SettingsWindow_FromTheMenu_TicksTheSyncFolderSavesTheUploadLimitAndTheStatusShowsTheUpload()
		{
			var settingsItem = tray.MenuItem("Settings");
			Assert.True(settingsItem.Enabled);

			tray.Click(settingsItem);
			// WaitForModal polls until the modal window's controller is a SettingsViewController,
			// so the click itself does not have to wait.
			var settings = tray.WaitForModal<SettingsViewController>();
			// Everything that touches AppKit objects runs inside OnUiThread. Only the returned
			// rule is checked afterwards on the test thread.
			var syncFolderRule = TrayTests.OnUiThread(() =>
			{
				// the Folders tab's row for the sync folder, as the table shows it
				var folders = Member<TopLevelFoldersCommandsTableViewDelegate>(Member<FolderSelectionTabViewController>(settings, "folderSelelectionTabViewController"), "topLeveleFoldersTableDelegate");
				// The row is taken from the delegate's private controllers dictionary under
				// TopLevelFoldersName.PC. A missing key throws inside OnUiThread, which rethrows
				// it wrapped.
				var syncFolderRow = Member<System.Collections.Generic.Dictionary<TopLevelFoldersName, SelectTopFolderToSyncCommandViewController>>(folders, "controllers")[TopLevelFoldersName.PC];
				// Reading View loads the row's view before its check box outlet is read.
				Assert.NotNull(syncFolderRow.View);
				Assert.Equal(NSCellStateValue.On, Member<NSButton>(syncFolderRow, "IsMappedLocally").State);
				return syncFolderRow.GetPolicyRule();
			});
			Assert.Equal("filesync", syncFolderRule.RelativePath);
			Assert.True(syncFolderRule.IsSynced);

			TrayTests.OnUiThread(() =>
			{
				var bandwidth = Member<BandWidthTabViewController>(settings, "bandWidthTabViewController");
				// The input is set the way a user would set it, and the save goes through the same
				// selector the window's button sends, so the controller's own save path runs.
				Member<NSButton>(bandwidth, "limitUploadRadio").State = NSCellStateValue.On;
				Member<NSTextField>(bandwidth, "uploadRateValue").StringValue = "1";
				return settings.PerformSelector(new Selector("updateItemsButtonClicked:"), null);
			});
			// The save has finished once the settings window is no longer modal and the Settings
			// item is enabled again. The ?. operator keeps a missing modal window from throwing.
			Assert.True(WaitFor(() => TrayTests.OnUiThread(() => !(NSApplication.SharedApplication.ModalWindow?.WindowController is SettingsViewController)) && settingsItem.Enabled));
			// the wizard's folders step and the Folders tab saved every top-level folder's rule
			Assert.DoesNotContain("Failed to apply new folder policy", tray.LogLines());

			// 1 KB/s: the upload lasts long enough to be seen
			var content = new byte[200000];
			// Seed 1 makes the content the same on every run. At 1000 bytes per second per unit,
			// as the bandwidth test's 250 to 250000 shows, 200000 bytes take about 200 seconds.
			// That is longer than the 60-second wait, so the upload is still running when the poll
			// looks for it.
			new Random(1).NextBytes(content);
			File.WriteAllBytes(Path.Combine(tray.SyncFolderPath, "slow.bin"), content);
			// The menu title and the tooltip must both show the upload in the same poll. A null
			// tooltip is treated as empty instead of throwing.
			Assert.True(WaitFor(() => TrayTests.OnUiThread(() => tray.Menu.ItemArray().Any(item => item.Title.StartsWith("Uploading: 1 file")))
				&& (tray.Status.ToolTip ?? string.Empty).Contains("Uploading: 1 file")));
		}

		[Fact]
		public void SettingsTab_SyncFolderMovedIntoItself_ShowsTheRefusalAndKeepsTheFolder()
		{
			tray.Click(tray.MenuItem("Settings"));
			var settings = tray.WaitForModal<SettingsViewController>();
			var location = Member<SettingsTabViewController>(settings, "settingsTabController");
			// The line asserted below is caught from standard output. Console.Out is swapped only
			// around the click and is restored in finally, so a throwing click does not leave the
			// console redirected.
			var shown = new StringWriter();
			var console = Console.Out;
			Console.SetOut(shown);
			try
			{
				TrayTests.OnUiThread(() =>
				{
					var pathControl = Member<NSPathControl>(location, "syncFolderPathControl");
					// The current sync folder itself is chosen as its new location.
					pathControl.ClickedPathItem = new NSPathComponentCell { Url = new NSUrl(tray.SyncFolderPath, true) };
					return location.PerformSelector(new Selector("selectedPathChanged:"), pathControl);
				});
			}
			finally
			{
				Console.SetOut(console);
			}

			Assert.Contains("[Close] answered Close", shown.ToString());
			// NeedRemap must stay false after the refused choice.
			Assert.False(location.NeedRemap);
			// Cancelling closes the window, so the next test does not find a settings window still
			// modal. The wait below confirms that it closed.
			TrayTests.OnUiThread(() => settings.PerformSelector(new Selector("cancelButtonClicked:"), null));
			Assert.True(WaitFor(() => TrayTests.OnUiThread(() => !(NSApplication.SharedApplication.ModalWindow?.WindowController is SettingsViewController))));
		}

		[Fact]
		public void Start_UpdateMarkerStands_HandsOffAndCloses()
		{
			// The folder lies under the fixture's root, so the fixture's Dispose removes it with
			// the rest.
			string folder = Path.Combine(tray.Root, "handoff");
			Directory.CreateDirectory(folder);
			string unityConfig = Path.Combine(folder, "unity.config");
			// Maps IUpdaterDeployer to RecordingUpdaterDeployer by assembly-qualified names. The
			// file is passed to the program with /UnityConfigFilePath, and the line asserted later
			// can only come from that deployer.
			File.WriteAllText(unityConfig,
				"<configuration><configSections><section name=\"unity\" type=\"Microsoft.Practices.Unity.Configuration.UnityConfigurationSection, Microsoft.Practices.Unity.Configuration\" /></configSections>" +
				"<unity xmlns=\"http://schemas.microsoft.com/practices/2010/unity\"><container>" +
				"<register type=\"" + typeof(IUpdaterDeployer).AssemblyQualifiedName + "\" mapTo=\"" + typeof(RecordingUpdaterDeployer).AssemblyQualifiedName + "\" />" +
				"</container></unity></configuration>");
			// A fixed absolute path outside every temp root, so the finally below must remove it
			// whatever happens.
			string marker = "/Library/Application Support/Sync/Updates/AppUpdating.lock";
			// The TCP port differs from the one given to the class fixture's tray, and
			// single-instance mode is off, so this process can start beside it.
			var startInfo = new ProcessStartInfo("mono", string.Format(
				"\"{0}\" /UnityConfigFilePath:\"{1}\" /LocatorServiceBaseUri:http://127.0.0.1:1 /ApplicationFolderPath:\"{2}/app\" /SyncFolderPath:\"{2}/Sync\" " +
				"/ClientUpdateInfosStoragePath:\"{2}/clients\" /UnifiedLoginPageUri:http://127.0.0.1:1/signin /UnifiedLoginRedirectUri:http://127.0.0.1:1/signin/done/ " +
				"/UnifiedLoginClientId:sync-desktop /EnableSingleInstanceMode:false /TcpServerPort:18521",
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sync.Desktop.Mac.exe"), unityConfig, folder))
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			bool exited = false;
			string log;
			try
			{
				// machine-wide: every tray that sees the marker closes, so it stands only until this one has seen it
				Directory.CreateDirectory(Path.GetDirectoryName(marker));
				// The marker is written line by line as given. Its second line is a UTC time five
				// minutes ahead, formatted with the invariant culture.
				File.WriteAllLines(marker, new[] { "2", DateTime.UtcNow.AddMinutes(5).ToString(CultureInfo.InvariantCulture), "/bin/true", string.Empty });
				// The callback runs once the line is seen or the timeout passes. It deletes the
				// marker at once, then gives the program 30 seconds to exit. Its answer both
				// records exited and tells RunUntil not to kill a program that has left by itself.
				log = TrayTests.RunUntil(startInfo, "Update started", Timeout, process =>
				{
					File.Delete(marker);
					return exited = process.WaitForExit(30000);
				});
			}
			finally
			{
				// Deleting the marker again covers a RunUntil that threw before the callback ran.
				// File.Delete on a missing file does nothing.
				File.Delete(marker);
			}

			// The program's output is the assertion message, so a failure shows what it printed.
			Assert.True(exited, log);
			Assert.Contains("RestartAfterUpdateCommand handed to the updater", log);
			Assert.Contains("Closing all open windows before shutdown...", log);
		}

		private static bool WaitFor(Func<bool> condition)
		{
			// The condition is checked before each 200 ms sleep, so a condition that already holds
			// returns at once. The deadline is tested only after a failed check. With the
			// 60-second Timeout, that gives about 300 checks at most.
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed > Timeout)
				{
					return false;
				}
				Thread.Sleep(200);
			}
			return true;
		}

		private static T Member<T>(object owner, string name)
		{
			var property = owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic);
			// A non-public instance property is tried first, then a field of the same name. A name
			// that is neither makes GetField return null, and the call throws.
			return (T)(property != null ? property.GetValue(owner) : owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner));
		}

		/// <summary>The updater's deployer for the hand-off test: writes what it is handed to the log instead of starting the updater.</summary>
		public sealed class RecordingUpdaterDeployer : IUpdaterDeployer
		{
			public void StartUpdaterFromTempFolder(UpdaterCommand updaterCommand)
			{
				// Writes only the command's runtime type name to standard output, where the
				// hand-off test finds it in the program's output.
				Console.WriteLine("{0} handed to the updater", updaterCommand.GetType().Name);
			}
		}

		/// <summary>
		/// The tests that share the tray's main loop run one at a time, and apart from the other tests: the update marker that
		/// the hand-off test writes closes every tray on the machine, those that other tests start too.
		/// </summary>
		[CollectionDefinition("Tray main loop", DisableParallelization = true)]
		public sealed class TrayMainLoop
		{
		}

		/// <summary>The log lines of the loggers that a rule hands to it, as they are written.</summary>
		internal sealed class LineTarget : TargetWithLayout
		{
			/// <summary>
			/// Written from the logging threads and read from the test thread, so every access
			/// locks the list itself.
			/// </summary>
			public readonly System.Collections.Generic.List<string> Lines = new System.Collections.Generic.List<string>();

			protected override void Write(LogEventInfo logEvent)
			{
				lock (Lines)
				{
					// Only the formatted message is kept, without level or logger name, so tests
					// compare bare message text.
					Lines.Add(logEvent.FormattedMessage);
				}
			}
		}

		/// <summary>
		/// The tray controller from the tray's container, run and set up once: the web sign-in, the wizard's sync folder
		/// location and folders to sync steps as they stand, then it runs with sync enabled.
		/// </summary>
		public sealed class RunningTray : IDisposable
		{
			public readonly string Root = Path.Combine(Path.GetTempPath(), "tray-menu-" + Guid.NewGuid().ToString("N"));
			private readonly LineTarget log = new LineTarget();
			private readonly StorageServerFixture server = new StorageServerFixture();
			private readonly IUnityContainer container;
			private readonly MacTrayApplicationController controller;

			public RunningTray()
			{
				// Adds a rule to the existing NLog configuration, or to a new one, and assigns it
				// back so the change takes effect. Only loggers named Sync.Desktop.Mac.* at Info
				// and above reach the target.
				var configuration = LogManager.Configuration ?? new LoggingConfiguration();
				configuration.AddRule(LogLevel.Info, LogLevel.Fatal, log, "Sync.Desktop.Mac.*");
				LogManager.Configuration = configuration;

				string home = Path.Combine(Root, "home");
				// Trimming the trailing slash lets paths be appended as uri + "/signin" without a
				// doubled slash.
				string uri = server.BaseUri.ToString().TrimEnd('/');
				SyncFolderPath = Path.Combine(home, "Sync");
				// Each of these six folders is also passed below as its own settings path.
				foreach (var folder in new[] { "Desktop", "Documents", "Downloads", "Music", "Pictures", "Videos" })
				{
					Directory.CreateDirectory(Path.Combine(home, folder)); // the folders a home on the host has
				}
				container = new MacTrayApplicationUnityContainerFactory().GetContainer()
					.RegisterInstance<IApplicationSettingsManager>(new SetupStepTests.Settings(
						"/LocatorServiceBaseUri:" + uri, "/ApplicationFolderPath:" + Path.Combine(Root, "app"), "/SyncFolderPath:" + SyncFolderPath,
						"/DesktopFolderPath:" + Path.Combine(home, "Desktop"), "/DocumentsFolderPath:" + Path.Combine(home, "Documents"),
						"/DownloadsFolderPath:" + Path.Combine(home, "Downloads"), "/MusicFolderPath:" + Path.Combine(home, "Music"),
						"/PicturesFolderPath:" + Path.Combine(home, "Pictures"), "/VideosFolderPath:" + Path.Combine(home, "Videos"),
						"/ClientUpdateInfosStoragePath:" + Path.Combine(Root, "clients"), "/UnifiedLoginPageUri:" + uri + "/signin",
						"/UnifiedLoginRedirectUri:" + uri + "/signin/done/", "/UnifiedLoginClientId:sync-desktop",
						"/EnableSingleInstanceMode:false", "/TcpServerPort:18520", "/EnableFirstRunActions:true"));
				ApplicationService = container.Resolve<IDesktopApplicationService>();
				// The delegate, Run and the status item read all happen on the UI thread. The item
				// taken is the last one in the system status bar, which assumes that Run added the
				// tray's item last.
				controller = TrayTests.OnUiThread(() =>
				{
					NSApplication.SharedApplication.Delegate = new AppDelegate();
					var trayController = container.Resolve<MacTrayApplicationController>();
					trayController.Run();
					Status = NSStatusBar.SystemStatusBar.Items.Last();
					return trayController;
				});

				// Goes through the wizard as a user would: wait for its window, press Next, wait
				// for the title Folders to sync, press Next again, then wait for sync to be
				// enabled. The messages name the step or the state if a wait times out.
				var wizard = WaitForModal<InitialSetupViewContainerWindowController>();
				TrayTests.OnUiThread(() => wizard.PerformSelector(new Selector("NextButtonClicked:"), null));
				Assert.True(WaitFor(() => TrayTests.OnUiThread(() => Member<NSTextField>(wizard, "StepTitle").StringValue) == "Folders to sync"), "the folders step");
				TrayTests.OnUiThread(() => wizard.PerformSelector(new Selector("NextButtonClicked:"), null));
				Assert.True(WaitFor(() => ApplicationService.StateInfo.Substate == ApplicationSubstate.SyncEnabled), ApplicationService.StateInfo.ToString());
			}

			public IDesktopApplicationService ApplicationService { get; private set; }

			public string SyncFolderPath { get; private set; }

			public NSStatusItem Status { get; private set; }

			public NSMenu Menu
			{
				get { return Status.Menu; }
			}

			public string[] LogLines()
			{
				// Returns a copy taken under the lock, so callers can enumerate it while the
				// target keeps appending.
				lock (log.Lines)
				{
					return log.Lines.ToArray();
				}
			}

			public NSMenuItem MenuItem(string title)
			{
				// Single matches the exact title, so this throws if the menu has no item, or more
				// than one item, with that title.
				return TrayTests.OnUiThread(() => Menu.ItemArray().Single(item => item.Title == title));
			}

			public void Click(NSMenuItem item)
			{
				// Sends the item's action straight to its target, as a click would. Any exception
				// comes back wrapped by OnUiThread.
				TrayTests.OnUiThread(() => item.Target.PerformSelector(item.Action, item));
			}

			public T WaitForModal<T>() where T : NSWindowController
			{
				T found = null;
				// found is reassigned on every poll, so the value returned comes from the check
				// that succeeded. The as cast yields null for any other controller, so a different
				// modal window keeps the wait going.
				Assert.True(WaitFor(() => (found = TrayTests.OnUiThread(() => NSApplication.SharedApplication.ModalWindow?.WindowController as T)) != null), typeof(T).Name + ", " + ApplicationService.StateInfo);
				return found;
			}

			public void Dispose()
			{
				// Shutdown runs on the UI thread first, then the application service stops, and
				// only then are the container and the server fixture disposed.
				TrayTests.OnUiThread(() =>
				{
					controller.OnShutdown();
					return 0;
				});
				ApplicationService.Stop();
				container.Dispose();
				server.Dispose();
				// The root is deleted last, and an IOException there is ignored, so teardown does
				// not fail on it.
				try
				{
					Directory.Delete(Root, true);
				}
				catch (IOException)
				{
				}
			}
		}
	}
}

/*
 * Builds the tray's dependency container with its settings manager replaced by one that reads
 * fixed arguments under a fresh temp folder. It then drives the sync folder location setup step
 * through the step's private path control. The constructor creates the folder and the container.
 * The single test starts the local configuration services, creates the step, picks three folders
 * in turn, and reads the NextEnabledChanged values and the error field after each pick. Dispose
 * releases the container and deletes the whole temp tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AppKit;
using Foundation;
using Microsoft.Practices.Unity;
using ObjCRuntime;
using Sync.Common.Utils.Settings;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl.Local;
using Sync.Desktop.Mac;
using Sync.Desktop.Mac.Impl;
using Xunit;

namespace Sync.Tests.Tray
{
	/// <summary>
	/// The setup wizard's sync folder location step, made as the setup window makes it from the tray's own container
	/// (settings pointed at a temp folder): the folder the user picks must pass the initial sync folder path validator.
	/// </summary>
	public class SetupStepTests : IDisposable
	{
		/// <summary>
		/// The GUID in "N" form (32 hex digits, no dashes) gives every test instance its own root,
		/// so runs never see each other's files.
		/// </summary>
		private readonly string root = Path.Combine(Path.GetTempPath(), "setup-step-" + Guid.NewGuid().ToString("N"));
		private readonly IUnityContainer container;

		public SetupStepTests()
		{
			Directory.CreateDirectory(root);
			// RegisterInstance on the factory's container replaces its settings manager, so
			// whatever this container later resolves reads these arguments, and all the paths sit
			// under root.
			container = new MacTrayApplicationUnityContainerFactory().GetContainer()
				.RegisterInstance<IApplicationSettingsManager>(new Settings(
					"/ApplicationFolderPath:" + Path.Combine(root, "data"),
					"/SyncFolderPath:" + Path.Combine(root, "home", "Sync"),
					"/DesktopFolderPath:" + Path.Combine(root, "home", "Desktop"),
					"/UnifiedLoginPageUri:http://127.0.0.1:1/signin", "/UnifiedLoginRedirectUri:http://127.0.0.1:1/signin/done/", "/UnifiedLoginClientId:sync-desktop"));
		}

		[Fact]
		public void SyncFolderLocationStep_RefusesAFolderOnTheDesktopOrOneWithoutRoomForTheSyncFolderAndAcceptsAnother()
		{
			// the local configuration is loaded by the time the wizard shows
			var repository = container.Resolve<ILocalConfigurationRepository>();
			// Order matters here: initialize the repository on the data folder, start it, then
			// start the configuration manager, and only then load the local configuration.
			repository.Initialize(Path.Combine(root, "data"));
			((IService)repository).Start();
			((IService)container.Resolve<IConfigurationManager>()).Start();
			container.Resolve<IConfigurationManager>().LoadLocalConfiguration();
			// Of the three candidates, work lies under the configured Desktop folder, other holds
			// a file under the sync folder's name, and home has neither, so only home should pass.
			Directory.CreateDirectory(Path.Combine(root, "home", "Desktop", "work"));
			Directory.CreateDirectory(Path.Combine(root, "other"));
			File.WriteAllText(Path.Combine(root, "other", Sync.Desktop.Resources.CommonResources.SyncFolderName), "a file where the sync folder would go");

			var step = new SyncFolderLocationSetupStepViewController(container.Resolve<IDesktopApplicationService>(),
				container.Resolve<IInitialSyncFolderPathValidator>(), container.Resolve<IFileSystem>(), container.Resolve<IConfigurationManager>());
			// Reading View loads the step's view, which fills the outlets that Outlet and Choose
			// reach by reflection.
			Assert.NotNull(step.View);
			// One entry is recorded per event, so the indexes 0, 1 and 2 below assume that each
			// Choose call raises exactly one NextEnabledChanged.
			var nextEnabled = new List<bool>();
			step.NextEnabledChanged += (sender, e) => nextEnabled.Add(e.NewValue);
			var error = Outlet<NSTextField>(step, "ValidationErrorMessage");

			Choose(step, Path.Combine(root, "home", "Desktop", "work"));
			Assert.False(nextEnabled[0]);
			Assert.False(error.Hidden);
			Assert.NotEmpty(error.StringValue);

			Choose(step, Path.Combine(root, "other"));
			Assert.False(nextEnabled[1]);

			Choose(step, Path.Combine(root, "home"));
			Assert.True(nextEnabled[2]);
			Assert.True(error.Hidden);
		}

		public void Dispose()
		{
			container.Dispose();
			Directory.Delete(root, true);
		}

		/// <summary>The user clicks a folder in the step's path control.</summary>
		private static void Choose(SyncFolderLocationSetupStepViewController step, string folder)
		{
			var pathSelector = Outlet<NSPathControl>(step, "PathSelector");
			// The true argument marks the URL as a directory. The selector sent is the control's
			// own action, so the step runs the same handler a real click would.
			pathSelector.ClickedPathItem = new NSPathComponentCell { Url = new NSUrl(folder, true) };
			Assert.True(step.PerformSelector(new Selector("SelectedPathChanged:"), pathSelector));
		}

		private static T Outlet<T>(object controller, string name)
		{
			return (T)controller.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
		}

		/// <summary>The tray's settings, read from command-line style arguments instead of the process's own.</summary>
		internal sealed class Settings : MacTrayApplicationSettingManager
		{
			private readonly string[] arguments;

			public Settings(params string[] arguments)
			{
				this.arguments = arguments;
			}

			/// <summary>
			/// This replaces the base class's sources rather than adding to them: the iterator
			/// yields a single source built over the stored arguments.
			/// </summary>
			protected override IEnumerable<ISettingsSource> GetSettingsSources()
			{
				yield return new CommandLineSettingsSource(arguments);
			}
		}
	}
}

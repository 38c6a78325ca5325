/*
 * Entry point of the Mac updater. It logs the process id, the user and whether that user is root,
 * then builds a Unity container of singleton registrations. It resolves IUpdaterApplication, turns
 * the arguments into an UpdaterCommand and runs it. The exit code is 0 on success and 1 after any
 * exception, which is logged and flushed first.
 */
using System;
using System.Diagnostics;
using System.Linq;
using NLog;
using Microsoft.Practices.Unity;
using Sync.Common.Utils.SystemInfo;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.IO.Impl;
using Sync.Desktop.Core.Common.Unity;
using Sync.Desktop.Mac.Common;
using Sync.Desktop.Mac.Updater.Impl;
using Sync.Desktop.Updater.Application.Core;
using Sync.Desktop.Updater.Application.Core.Impl;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Common.Commands;
using Sync.Desktop.Updater.Common.Impl;
using Sync.Desktop.Updater.Helpers.Setup;
using Sync.Desktop.Updater.Helpers.Setup.Impl;
using ISetupHelper = Sync.Desktop.Updater.Helpers.Setup.ISetupHelper;
using UnityContainerExtensions = Sync.Desktop.Core.Common.Unity.UnityContainerExtensions;
using UnityContainer = Microsoft.Practices.Unity.UnityContainer;
using IUnityContainer = Microsoft.Practices.Unity.IUnityContainer;

namespace Sync.Desktop.Mac.Updater
{
	class MainClass
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		static int Main(string[] args)
		{
		    // Root is detected only by the user name, and the flag is used only in the start-up
		    // log line.
		    var isRoot = Environment.UserName == "root";

		    try
		    {
		        // The handler is attached before any other work, so failures escaping outside this
		        // try block are still logged.
		        AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
		        Logger.Info("{0} Starting updater. Process id: {1}, User name: {2}, IsRoot: {3}. Arguments: {4}",
		            DateTime.Now, Process.GetCurrentProcess().Id, Environment.UserName, isRoot, String.Join(" ", args));

		        // The container is disposed when the command finishes or throws, before the catch
		        // block runs.
		        using (var container = BuildContainer())
		        {
		            var updaterApp = container.Resolve<IUpdaterApplication>();
		            // Parsing happens inside the try block, so if it throws, the error is logged
		            // and the exit code is 1.
		            var command = UpdaterCommand.ParseCommandLine(args);
		            updaterApp.ExecuteCommand(command);
		        }
		        return 0;
		    }
		    catch (Exception ex)
		    {
		        Logger.Fatal(ex, "Updater application error");
		        // The flush lets buffered log targets be written before the process returns,
		        // waiting at most 30 seconds.
		        NLog.LogManager.Flush(TimeSpan.FromSeconds(30));
				return 1;
           	}
		}

		private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			// The as cast yields null when the thrown object is not an Exception; the message is
			// still logged.
			Logger.Fatal(args.ExceptionObject as Exception, "Unhandled updater exception");
			NLog.LogManager.Flush(TimeSpan.FromSeconds(30));
		}

		/// <summary>
		/// Build IoC Container
		/// </summary>
		private static IUnityContainer BuildContainer()
		{
			// Unity builds the whole dependency graph when IUpdaterApplication is resolved in
			// Main, so each interface used by those types needs a registration here.
			var container = new UnityContainer();

			// Register application
			container.RegisterTypeAsSingleton<IUpdaterApplication, UpdaterApplication>();

			container.RegisterTypeAsSingleton<IFileSystem, MonoFileSystem>();

			container.RegisterTypeAsSingleton<ISetupInfoProvider, SetupInfoProvider>();
			container.RegisterTypeAsSingleton<ISetupHelper, SetupHelper>();
			// IFileSystemHelper maps to MacFileSystemHelper, so directory permission changes
			// requested through it run chmod.
			container.RegisterTypeAsSingleton<IFileSystemHelper, MacFileSystemHelper>();
            container.RegisterTypeAsSingleton<ISetupRunner, MacSetupRunner>();

			container.RegisterTypeAsSingleton<IUpdaterConfigurationManager, UpdaterConfigurationManager>();
			container.RegisterTypeAsSingleton<IApplicationInfoProvider, MacApplicationInfoProvider>();
			container.RegisterTypeAsSingleton<IDeviceIDProvider, MacDeviceIDProvider>();
			container.RegisterTypeAsSingleton<IUpdaterStateManager, UpdaterStateManager>();
			container.RegisterTypeAsSingleton<IUpdaterStateRepository, UpdaterStateRepository>();
			container.RegisterTypeAsSingleton<IUpdaterDeployer, MacUpdaterDeployer>();
			container.RegisterTypeAsSingleton<IRunningUpdateManager, RunningUpdateManager>();
			container.RegisterTypeAsSingleton<IUpdateManager, UpdateManager>();

			container.RegisterTypeAsSingleton<IUpdateManifestsRequestParamsProvider, UpdateManifestsRequestParamsProvider>();
            container.RegisterTypeAsSingleton<IClientUpdateInfoProvider, ClientUpdateInfoProvider>();

			// The caller owns the returned container and disposes it in Main.
			return container;
		}
	}
}

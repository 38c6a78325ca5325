/*
 * Implements application shutdown and restart for the Mac tray application. Shutdown only raises
 * ApplicationCloseRequested, leaving the actual close to its subscribers. Restart merges the
 * command-line arguments, launches the bundled restarter helper with them and then performs the
 * same shutdown.
 */
using System;
using System.Diagnostics;
using Foundation;
using Sync.Common.Utils.Extensions;
using Sync.Common.Utils.Settings;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Impl;
using Sync.Desktop.Resources;
using AppKit;
using System.Collections.Generic;

namespace Sync.Desktop.Mac.Impl
{
    public class MacTrayApplicationShutdownManager : ApplicationShutdownManagerBase,IMacApplicationShutdownManager
    {
        #region Constructors

        public MacTrayApplicationShutdownManager(IApplicationSettingsManager applicationSettingsManager)
            : base(applicationSettingsManager)
        {
        }

        #endregion

        #region IMacApplicationShutdownManager impl

        public event EventHandler ApplicationCloseRequested;

        #endregion
 
        #region ApplicationShutdownManagerBase impl

        protected override void DoShutdown()
        {
            this.RaiseEvent(ApplicationCloseRequested);
        }

        protected override void DoRestart(IDictionary<string, string> additionalRestartParameters = null)
        {
            Dictionary<string, string> restartArgs = new Dictionary<string, string>();
            // Base restart arguments come first; an additional parameter with the same key
            // replaces the base value. Example: base {a=1} with additional {a=2, b=3} gives {a=2,
            // b=3}.
            foreach (KeyValuePair<string, string> item in ApplicationRestartHelper.GetRestartCommandLineArgs())
            {
                restartArgs[item.Key] = item.Value;
            }
            if (additionalRestartParameters != null)
            {
                foreach (KeyValuePair<string, string> item in additionalRestartParameters)
                {
                    restartArgs[item.Key] = item.Value;
                }
            }
            var restartCommandLine = CommandLineHelper.BuildArgumentsString(restartArgs);

            int processID = Process.GetCurrentProcess().Id;
            NSTask task = new NSTask();

            // The helper is the main bundle resource named restarter with no extension. Its
            // arguments are the bundle path, this process ID, a name built from the application
            // name, and the merged argument string.
            task.LaunchPath = NSBundle.MainBundle.PathForResource("restarter", string.Empty);
            task.Arguments = new string[] {
                NSBundle.MainBundle.BundlePath,
                processID.ToString(),
                string.Format("{0}_ARGV", CommonResources.ApplicationName),
                restartCommandLine
            };

            // The helper is launched before shutdown is requested, so it is already running when
            // the close event is raised.
            task.Launch();
            DoShutdown();
        }

        #endregion
    }
}

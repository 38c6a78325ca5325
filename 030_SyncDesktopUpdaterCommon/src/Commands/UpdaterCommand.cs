/*
 * Converts updater commands to and from command-line text so one process can tell another updater
 * process what to do. A static name-to-type table links each command name to its class. Parsing
 * reads the "Command" setting, creates that class and lets it load its own settings.
 * GetCommandLine runs the same path backwards: Save fills a dictionary, starting with the
 * command's name, and each entry becomes a /Key:"Value" switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sync.Common.Contracts;
using Sync.Common.Utils.Settings;
using Sync.Desktop.Updater.Common.Commands.SystemLevel;
using Sync.Desktop.Updater.Common.Commands.UserLevel;

namespace Sync.Desktop.Updater.Common.Commands {
    public abstract class UpdaterCommand {
        /// <summary>
        /// Names are matched case-insensitively, so "installupdate" and "InstallUpdate" pick the
        /// same type; each type must appear under exactly one name for Save to work.
        /// </summary>
        private static readonly Dictionary<string, Type> UpdaterCommands;

        static UpdaterCommand() {
            UpdaterCommands = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

            UpdaterCommands.Add("RestartAfterUpdate", typeof(RestartAfterUpdateCommand));
            UpdaterCommands.Add("CheckAndInstallUpdate", typeof(CheckAndInstallUpdateCommand));
            UpdaterCommands.Add("EnsureAllApplicationInstancesAreClosed", typeof(EnsureAllApplicationInstancesAreClosedCommand));
            UpdaterCommands.Add("InstallUpdate", typeof(SystemLevel.InstallUpdateCommand));
            UpdaterCommands.Add("RestartClosedApplications", typeof(RestartClosedApplicationsCommand));
        }

        public static UpdaterCommand ParseCommandLine(string commandLine) {
            Guard.NotNull(commandLine, "commandLine");

            // The string is split into separate parameters, then parsed the same way as the list
            // overload.
            return ParseCommandLine(CommandLineHelper.SplitParameters(commandLine));
        }

        public static UpdaterCommand ParseCommandLine(IEnumerable<string> commandLineParameters) {
            Guard.NotNull(commandLineParameters, "commandLineParameters");

            var settingsReader = new SettingsReader(new ISettingsSource[] { new CommandLineSettingsSource(commandLineParameters) });

            var command = settingsReader.GetString("Command");

            if (String.IsNullOrEmpty(command)) {
                throw new InvalidOperationException("Command not specified");
            }

            // A name missing from the table makes the indexer throw KeyNotFoundException. Each
            // registered type needs a public parameterless constructor for
            // Activator.CreateInstance.
            var updaterCommand = (UpdaterCommand)Activator.CreateInstance(UpdaterCommands[command]);

            // Subclasses override Load to read their own settings from the same reader that
            // supplied "Command".
            updaterCommand.Load(settingsReader);

            return updaterCommand;
        }

        public string GetCommandLine() {
            var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            Save(dictionary);

            var stringBuilder = new StringBuilder();

            foreach (var keyValuePair in dictionary) {
                // Each entry becomes /Key:"Value" followed by a space, with inner quotes written
                // as \". For example, Command=InstallUpdate gives /Command:"InstallUpdate" .
                stringBuilder.AppendFormat("/{0}:\"{1}\" ", keyValuePair.Key, keyValuePair.Value.Replace("\"", "\\\""));
            }

            return stringBuilder.ToString();
        }

        protected virtual void Load(SettingsReader settingsReader) {

        }

        protected virtual void Save(IDictionary<string, string> dictionary) {
            // This is a reverse lookup in the table. Single throws if the runtime type is not
            // registered or appears under more than one name, so overrides should call this base
            // method.
            dictionary["Command"] = UpdaterCommands.Single(p => p.Value == GetType()).Key;
        }
    }
}

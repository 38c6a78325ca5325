/*
 * Describes an installer to launch and an optional integer WaitForProcessToExit value, which is
 * stored to and read from key-value settings and compared by value. Save and Load use matching
 * Installer.FilePath, Installer.Arguments and WaitForProcessToExit keys, and equality and
 * persistence both treat an unset wait as different from any number.
 */
using System.Collections.Generic;
using Sync.Common.Utils.Settings;

namespace Sync.Desktop.Updater.Common.Commands.SystemLevel
{
    public class InstallUpdateCommand : UpdaterCommand
    {
        public ProcessStartParameters Installer { get; set; }
        public int? WaitForProcessToExit { get; set; }

        public static bool operator ==(InstallUpdateCommand left, InstallUpdateCommand right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(InstallUpdateCommand left, InstallUpdateCommand right)
        {
            return !Equals(left, right);
        }

        #region Equality members

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((InstallUpdateCommand) obj);
        }

        public override int GetHashCode()
        {
            // A nullable hash is 0 when unset, the same as for 0, so null and 0 share a hash but
            // still differ under Equals.
            return ((Installer != null ? Installer.GetHashCode() : 0)*397) ^ WaitForProcessToExit.GetHashCode();
        }

        protected override void Load(SettingsReader settingsReader)
        {
            base.Load(settingsReader);
            Installer = new ProcessStartParameters(settingsReader.GetString("Installer.FilePath"),
                                                  settingsReader.GetString("Installer.Arguments") ?? string.Empty);
            WaitForProcessToExit = settingsReader.GetInt("WaitForProcessToExit");
        }

        protected override void Save(IDictionary<string, string> dictionary)
        {
            base.Save(dictionary);
            dictionary["Installer.FilePath"] = Installer.FilePath;
            dictionary["Installer.Arguments"] = Installer.Arguments;
            // An unset wait writes no key at all rather than an empty value, so the dictionary
            // holds WaitForProcessToExit only when a number was given.
            if (WaitForProcessToExit.HasValue)
            {
                dictionary["WaitForProcessToExit"] = WaitForProcessToExit.Value.ToString();
            }
        }

        protected bool Equals(InstallUpdateCommand other)
        {
            if (Equals(Installer, other.Installer))
            {
                int? waitForProcessToExit = WaitForProcessToExit;
                int? otherWaitForProcessToExit = other.WaitForProcessToExit;
                // Compares both value and presence, so null and 0 differ: null gives
                // GetValueOrDefault 0 and HasValue false, while 0 gives 0 and true, so the second
                // test fails.
                return waitForProcessToExit.GetValueOrDefault() == otherWaitForProcessToExit.GetValueOrDefault() && waitForProcessToExit.HasValue == otherWaitForProcessToExit.HasValue;
            }
            return false;
        }

        #endregion
    }
}

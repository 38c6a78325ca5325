/*
 * Carries the two programs to launch once an update finishes, one for success and one for failure,
 * and persists them as flat key-value settings. Save writes a FilePath key and an Arguments key
 * for each program, and Load reads the same four keys back into new ProcessStartParameters, so the
 * key names in both methods must stay identical for a round trip. Equality and hashing compare
 * both programs by value.
 */
using System.Collections.Generic;
using Sync.Common.Utils.Settings;

namespace Sync.Desktop.Updater.Common.Commands.UserLevel
{
    public class RestartAfterUpdateCommand : UpdaterCommand
    {
        public ProcessStartParameters StartAfterUpdate { get; set; }
        public ProcessStartParameters StartWhenUpdateFails { get; set; }

        public static bool operator ==(RestartAfterUpdateCommand left, RestartAfterUpdateCommand right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(RestartAfterUpdateCommand left, RestartAfterUpdateCommand right)
        {
            return !Equals(left, right);
        }

        #region Equality members

        public override string ToString()
        {
            return string.Format("StartAfterUpdate: {0}, StartWhenUpdateFails: {1}", StartAfterUpdate, StartWhenUpdateFails);
        }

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
            return Equals((RestartAfterUpdateCommand) obj);
        }

        public override int GetHashCode()
        {
            return ((StartAfterUpdate != null ? StartAfterUpdate.GetHashCode() : 0)*397) ^ (StartWhenUpdateFails != null ? StartWhenUpdateFails.GetHashCode() : 0);
        }

        /// <summary>
        /// A missing Arguments key falls back to an empty string because the ProcessStartParameters
        /// constructor guards arguments against null; FilePath gets no fallback and reaches the
        /// Guard exactly as read.
        /// </summary>
        protected override void Load(SettingsReader settingsReader)
        {
            base.Load(settingsReader);
            StartAfterUpdate = new ProcessStartParameters(settingsReader.GetString("StartAfterUpdate.FilePath"),
                              settingsReader.GetString("StartAfterUpdate.Arguments") ?? string.Empty);
            StartWhenUpdateFails = new ProcessStartParameters(settingsReader.GetString("StartWhenUpdateFails.FilePath"),
                                                              settingsReader.GetString("StartWhenUpdateFails.Arguments") ?? string.Empty);
        }

        /// <summary>
        /// Both programs must be set before saving, because their members are read without a null
        /// check; the inherited entries are written first, then the four program keys are added to
        /// the same dictionary.
        /// </summary>
        protected override void Save(IDictionary<string, string> dictionary)
        {
            base.Save(dictionary);
            dictionary["StartAfterUpdate.FilePath"] = StartAfterUpdate.FilePath;
            dictionary["StartAfterUpdate.Arguments"] = StartAfterUpdate.Arguments;
            dictionary["StartWhenUpdateFails.FilePath"] = StartWhenUpdateFails.FilePath;
            dictionary["StartWhenUpdateFails.Arguments"] = StartWhenUpdateFails.Arguments;
        }

        protected bool Equals(RestartAfterUpdateCommand other)
        {
            return object.Equals(StartAfterUpdate, other.StartAfterUpdate) && object.Equals(StartWhenUpdateFails, other.StartWhenUpdateFails);
        }

        #endregion
    }
}

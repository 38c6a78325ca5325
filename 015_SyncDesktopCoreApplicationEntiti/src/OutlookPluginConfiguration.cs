/*
 * Holds the add-in settings, a diagnostics base URI and a sync folder path, which the public
 * constructor passes to Guard checks before storing them. Empty() builds an instance through the
 * private constructor, so both get-only properties stay null and no check runs. Equality is by
 * value over both properties. The operators go through static object.Equals, which handles null
 * operands before calling the override.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    using System;

    using Sync.Common.Contracts;

    /// <summary>
    ///     Desktop sync Outlook-specific configuration entity
    /// </summary>
    public class OutlookPluginConfiguration
    {
        public OutlookPluginConfiguration(Uri diagnosticServiceUrlBase, string syncFolderPath)
        {
            Guard.NotNull(diagnosticServiceUrlBase, "diagnosticServiceUrlBase");
            Guard.NotNullOrEmpty(syncFolderPath, "syncFolderPath");

            DiagnosticServiceUrlBase = diagnosticServiceUrlBase;
            SyncFolderPath = syncFolderPath;
        }

        /// <summary>
        /// Leaves both properties null; within this class only Empty() calls it.
        /// </summary>
        private OutlookPluginConfiguration() { }

        public static OutlookPluginConfiguration Empty()
        {
            return new OutlookPluginConfiguration();
        }

        public Uri DiagnosticServiceUrlBase { get; }

        public string SyncFolderPath { get; }

        public static bool operator ==(OutlookPluginConfiguration left, OutlookPluginConfiguration right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(OutlookPluginConfiguration left, OutlookPluginConfiguration right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so an instance of a derived type never equals a
            // base instance.
            if (obj.GetType() != GetType()) return false;

            return Equals((OutlookPluginConfiguration)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The null checks matter for instances made by Empty(). unchecked keeps the
                // multiply by 397 wrapping on overflow even under checked compilation.
                return ((DiagnosticServiceUrlBase != null ? DiagnosticServiceUrlBase.GetHashCode() : 0) * 397)
                       ^ (SyncFolderPath != null ? SyncFolderPath.GetHashCode() : 0);
            }
        }

        protected bool Equals(OutlookPluginConfiguration other)
        {
            // string.Equals here is ordinal and case-sensitive, so two paths that differ only in
            // letter case are unequal.
            return Equals(DiagnosticServiceUrlBase, other.DiagnosticServiceUrlBase)
                   && string.Equals(SyncFolderPath, other.SyncFolderPath);
        }
    }
}

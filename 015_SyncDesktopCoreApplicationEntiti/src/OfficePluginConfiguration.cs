/*
 * Bundles the settings passed to the office add-in: the folder mappings, the client identifier, a
 * diagnostic service base address and the current user's contact type. Values are fixed at
 * construction, the mappings are copied into a private list, and IsUserExternal is worked out once
 * from the contact type. Empty() builds an instance with no mappings, no diagnostic address and
 * default values for the rest. The public constructor cannot produce that, because it rejects a
 * null address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Utils.Attributes;
using Sync.Common.Utils.Collections;

namespace Sync.Desktop.Core.Application.Entities
{
    [Immutable]
    public class OfficePluginConfiguration
    {
        private readonly List<MappingInfo> mappedFolders;

        private OfficePluginConfiguration()
        {
            mappedFolders = new List<MappingInfo>();
        }

        public OfficePluginConfiguration(IEnumerable<MappingInfo> mappedFolders, Guid clientID, Uri diagnosticServiceUrlBase, ContactType currentUserContactType)
        {
            Guard.NotNull(mappedFolders, "mappedFolders");
            Guard.NotNull(diagnosticServiceUrlBase, "diagnosticServiceUrlBase");

            this.mappedFolders = new List<MappingInfo>(mappedFolders);
            ClientID = clientID;
            DiagnosticServiceUrlBase = diagnosticServiceUrlBase;
            CurrentUserContactType = currentUserContactType;
            // This is computed once rather than on each read. It stays in step with
            // CurrentUserContactType because both values are set here and never change.
            IsUserExternal = CurrentUserContactType == ContactType.External;
        }

        public IEnumerable<MappingInfo> MappedFolders
        {
            get 
            {
                return mappedFolders;
            }
        }

        public string SyncFolder
        {
            get
            {
                // Whenever any mappings exist, exactly one of them must be flagged IsSyncFolder,
                // because Single throws InvalidOperationException when none or several are
                // flagged. The chosen LocalPath becomes text through LocalPath's explicit string
                // conversion. With no mappings, the result is an empty string.
                if (MappedFolders.Any())
                {
                    return (string)MappedFolders.Single(folder => folder.IsSyncFolder).LocalPath;
                }

                return string.Empty;
            }
        }

        public Guid ClientID
        {
            get;
        }

        public Uri DiagnosticServiceUrlBase
        {
            get;
        }

        public ContactType CurrentUserContactType
        {
            get;
        }

        public bool IsUserExternal
        {
            get;
        }

        public static OfficePluginConfiguration Empty()
        {
            return new OfficePluginConfiguration();
        }

        public static bool operator ==(OfficePluginConfiguration left, OfficePluginConfiguration right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(OfficePluginConfiguration left, OfficePluginConfiguration right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            // Reads SyncFolder, so it throws in the same cases that property does.
            return "MappedFolders: " + string.Join(", ", MappedFolders.Select(x => x.ToString())) + ", " +
                   "SyncFolder: " + SyncFolder + ", " +
                   string.Format("ClientID: {0}, ", ClientID) +
                   string.Format("DiagnosticServiceUrlBase: {0}, ", DiagnosticServiceUrlBase) +
                   string.Format("CurrentUserContactType: {0}, ", CurrentUserContactType) +
                   string.Format("IsUserExternal: {0}", IsUserExternal);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((OfficePluginConfiguration)obj);
        }

        public override int GetHashCode()
        {
            // DiagnosticServiceUrlBase is null for an instance from Empty(), and the null check
            // turns that case into 0.
            return ((((MappedFolders != null
                           ? CollectionEqualityComparer.GetHashCode(mappedFolders)
                           : 0) * 397 ^
                      ClientID.GetHashCode()) * 397 ^
                     (DiagnosticServiceUrlBase != null
                          ? DiagnosticServiceUrlBase.GetHashCode()
                          : 0)) * 397 ^ (int)CurrentUserContactType) * 397 ^
                   IsUserExternal.GetHashCode();
        }

        protected bool Equals(OfficePluginConfiguration other)
        {
            // The static object.Equals lets two null diagnostic addresses match, so two Empty()
            // instances compare equal.
            return CollectionEqualityComparer.Equals(mappedFolders, other.mappedFolders) && ClientID.Equals(other.ClientID) && Equals(DiagnosticServiceUrlBase, other.DiagnosticServiceUrlBase) && CurrentUserContactType == other.CurrentUserContactType && IsUserExternal == other.IsUserExternal;
        }
    }
}

/*
 * Describes one explicit permission by id, type and level, with an optional password, expiration
 * date, creation date and linked flag that stay null when not given.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Common.Entities.ExplicitPermissions {
    public class ExplicitPermission {
        public ExplicitPermission(string id, ExplicitPermissionType type, ExplicitPermissionLevel level, string password = null,
            DateTime? expirationDate = null, DateTime? creationDate = null, bool? isLinked = null) {
            // Only the id is guarded, against null or empty; the optional arguments may all be
            // null.
            Guard.NotNullOrEmpty(id, "id");

            Id = id;
            Type = type;
            Level = level;
            Password = password;
            ExpirationDate = expirationDate;
            CreationDate = creationDate;
            IsLinked = isLinked;
        }

        public string Id { get; private set; }

        public ExplicitPermissionType Type { get; private set; }

        public ExplicitPermissionLevel Level { get; private set; }

        public string Password { get; private set; }

        public DateTime? ExpirationDate { get; private set; }

        public DateTime? CreationDate { get; private set; }

        /// <summary>
        /// Three states: null when not given, kept apart from an explicit false.
        /// </summary>
        public bool? IsLinked { get; private set; }
    }
}

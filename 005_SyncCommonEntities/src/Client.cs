/*
 * Describes one running client application: the device and OS it runs on, optional display and
 * identity text, last activity time and an optional category. The three constructors chain from
 * the widest to the narrowest, so type and version always go through the first constructor's
 * checks and each wider constructor adds only its own fields. The extra details dictionary is
 * copied when it comes in and again on every read. Instances never change; CopyWithClientCategory
 * returns a new one instead. The == and != operators route through Equals(object) into the
 * protected field-by-field comparison.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Common.Utils.Collections;
using System.Linq;

namespace Sync.Common.Entities
{
    /// <summary>
    /// Represents information to identify instance of a client application.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Gets the unique ID of a client.
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// Gets the informal type of a client (ex.: desktop).
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Gets the version of a client in any format.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Gets the device name (usually hostname).
        /// </summary>
        public string DeviceName { get; private set; }

        /// <summary>
        /// Gets the informal device model.
        /// </summary>
        public string DeviceModel { get; private set; }

        /// <summary>
        /// Gets the informal OS type (ex.: Windows or Linux).
        /// </summary>
        public string OSType { get; private set; }

        /// <summary>
        /// Gets the informal OS version.
        /// </summary>
        public string OSVersion { get; private set; }

        /// <summary>
        /// Gets the collection of additional key-value string pairs.
        /// Becomes a read-only shallow copy of provided dictionary.
        /// </summary>
        public Dictionary<string, string> Details => Copy(details);
        /// <summary>
        /// Private copy of the dictionary passed to the constructor, or null when none was given.
        /// The Details property returns a new copy of it on each access, so adding to or removing
        /// from the returned dictionary never changes this client.
        /// </summary>
        private readonly Dictionary<string, string> details;

        /// <summary>
        /// Gets the OS display name (for a browser or a native app).
        /// </summary>
        public string OSDisplayName { get; private set; }

        /// <summary>
        /// Gets the user display name (for a browser or a native app).
        /// </summary>
        public string UserDisplayName { get; private set; }

        /// <summary>
        /// Gets the user identity (for a browser or a native app).
        /// </summary>
        public string UserIdentity { get; private set; }

        /// <summary>
        /// Gets the timestamp when the client been active last time.
        /// </summary>
        public DateTime? LastActivityDate { get; private set; }

        /// <summary>
        /// Gets the client category.
        /// </summary>
        public ClientCategory? ClientCategory { get; private set; }

        /// <summary>
        /// Gets user agent composed of type and version.
        /// </summary>
        public string UserAgent => $"{Type}/{Version}";

        /// <summary>
        /// Initializes a new instance of the <see cref="Client"/> class.
        /// </summary>
        /// <param name="id">The unique ID of a client.</param>
        /// <param name="type">The informal type of a client (ex.: desktop).</param>
        /// <param name="version">The version of a client in any format.</param>
        /// <param name="deviceName">The device name (usually hostname).</param>
        /// <param name="deviceModel">The informal device model.</param>
        /// <param name="osType">The informal OS type (ex.: Windows or Linux).</param>
        /// <param name="osVersion">The informal OS version.</param>
        /// <param name="details">The collection of additional key-value string pairs.</param>
        public Client(Guid id, string type, string version, string deviceName, string deviceModel, string osType, string osVersion, Dictionary<string, string> details = null)
        {
            // Only type and version are checked. The device and OS strings are stored even when
            // they are null or empty.
            Guard.NotNullOrEmpty(type, nameof(type));
            Guard.NotNullOrEmpty(version, nameof(version));
            // The ID is a value type and is stored unchecked, so Guid.Empty is accepted like any
            // other value.
            ID = id;
            Type = type;
            Version = version;
            DeviceName = deviceName;
            DeviceModel = deviceModel;
            OSType = osType;
            OSVersion = osVersion;
            // Copying here means a later change to the caller's dictionary does not reach this
            // instance. A null argument stays null instead of becoming an empty dictionary.
            this.details = Copy(details);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Client"/> class.
        /// </summary>
        /// <param name="id">The unique ID of a client.</param>
        /// <param name="type">The informal type of a client (ex.: desktop).</param>
        /// <param name="version">The version of a client in any format.</param>
        /// <param name="deviceName">The device name (usually hostname).</param>
        /// <param name="deviceModel">The informal device model.</param>
        /// <param name="osType">The informal OS type (ex.: Windows or Linux).</param>
        /// <param name="osVersion">The informal OS version.</param>
        /// <param name="details">The collection of additional key-value string pairs.</param>
        /// <param name="osDisplayName">The OS display name (for a browser or a native app).</param>
        /// <param name="userDisplayName">The user display name (for a browser or a native app).</param>
        /// <param name="userIdentity">The user identity (for a browser or a native app).</param>
        /// <param name="lastActivityDate">The timestamp when the client been active last time.</param>
        public Client(
            Guid id,
            string type,
            string version,
            string deviceName,
            string deviceModel,
            string osType,
            string osVersion,
            Dictionary<string, string> details,
            string osDisplayName,
            string userDisplayName,
            string userIdentity,
            DateTime? lastActivityDate)
            : this(id, type, version, deviceName, deviceModel, osType, osVersion, details)
        {
            // The chained constructor has already checked and stored the base fields. This one
            // only adds the display, identity and activity values, and any of them may be null.
            OSDisplayName = osDisplayName;
            UserDisplayName = userDisplayName;
            UserIdentity = userIdentity;
            LastActivityDate = lastActivityDate;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Client"/> class.
        /// </summary>
        /// <param name="id">The unique ID of a client.</param>
        /// <param name="type">The informal type of a client (ex.: desktop).</param>
        /// <param name="version">The version of a client in any format.</param>
        /// <param name="deviceName">The device name (usually hostname).</param>
        /// <param name="deviceModel">The informal device model.</param>
        /// <param name="osType">The informal OS type (ex.: Windows or Linux).</param>
        /// <param name="osVersion">The informal OS version.</param>
        /// <param name="details">The collection of additional key-value string pairs.</param>
        /// <param name="osDisplayName">The OS display name (for a browser or a native app).</param>
        /// <param name="userDisplayName">The user display name (for a browser or a native app).</param>
        /// <param name="userIdentity">The user identity (for a browser or a native app).</param>
        /// <param name="lastActivityDate">The timestamp when the client been active last time.</param>
        /// <param name="clientCategory">The client category.</param>
        public Client(
                    Guid id,
                    string type,
                    string version,
                    string deviceName,
                    string deviceModel,
                    string osType,
                    string osVersion,
                    Dictionary<string, string> details,
                    string osDisplayName,
                    string userDisplayName,
                    string userIdentity,
                    DateTime? lastActivityDate,
                    ClientCategory? clientCategory) :
                    this(id, type,version, deviceName, deviceModel, osType, osVersion, details,
                        osDisplayName, userDisplayName, userIdentity, lastActivityDate)
        {
            // The category is assigned after both chained constructors have run. It stays null
            // whenever one of the shorter constructors is used.
            ClientCategory = clientCategory;
        }

        #region Comparison

        /// <summary>
        /// Compares client with other to check the value equality.
        /// </summary>
        /// <param name="left">The first <see cref="Client"/> instance.</param>
        /// <param name="right">The second <see cref="Client"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is the same as the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(Client left, Client right)
        {
            // object.Equals gives true for two nulls and false for one null before it reaches the
            // Equals(object) override, so comparing a null Client with == or != does not throw.
            return Equals(left, right);
        }

        /// <summary>
        /// Compares client with other to check the value inequality.
        /// </summary>
        /// <param name="left">The first <see cref="Client"/> instance.</param>
        /// <param name="right">The second <see cref="Client"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is different from the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(Client left, Client right)
        {
            return !Equals(left, right);
        }
        #endregion

        /// <summary>
        /// Creates a copy of an instance of a <see cref="Client"/> class that changes the client category.
        /// </summary>
        /// <param name="category">The updated value of the category of a client</param>
        /// <returns>A client object instance with updated client category property.</returns>
        public Client CopyWithClientCategory(ClientCategory category)
        {
            // Details returns a fresh copy and the constructor copies it again, so the new client
            // shares no dictionary with this one. Every other value is carried over unchanged and
            // only the category is replaced; for example, a client with a null category becomes
            // one whose category is the given value.
            return new Client(ID, Type, Version, DeviceName, DeviceModel, OSType, OSVersion,
                Details, OSDisplayName, UserDisplayName, UserIdentity, LastActivityDate, category);
        }

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this
        /// instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Rejecting null first keeps the GetType call below from being made on a null
            // reference.
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact runtime types must match, so an instance of a derived class is never equal
            // to a plain Client, even when every field is the same.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            // At this point obj is known to be a non-null Client of the same type, which is what
            // the protected overload relies on.
            return Equals((Client)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Each value is folded in as hash * 397 ^ valueHash, in the same order as the
                // protected Equals. Null strings and null nullable values add 0, and unchecked
                // lets the multiplication wrap instead of throwing.
                var hash = DictionaryEqualityComparer.GetHashCode(details);
                hash = hash * 397 ^ ID.GetHashCode();
                hash = hash * 397 ^ (Type != null ? Type.GetHashCode() : 0);
                hash = hash * 397 ^ (Version != null ? Version.GetHashCode() : 0);
                hash = hash * 397 ^ (DeviceName != null ? DeviceName.GetHashCode() : 0);
                hash = hash * 397 ^ (DeviceModel != null ? DeviceModel.GetHashCode() : 0);
                hash = hash * 397 ^ (OSType != null ? OSType.GetHashCode() : 0);
                hash = hash * 397 ^ (OSVersion != null ? OSVersion.GetHashCode() : 0);
                hash = hash * 397 ^ (OSDisplayName != null ? OSDisplayName.GetHashCode() : 0);
                hash = hash * 397 ^ (UserDisplayName != null ? UserDisplayName.GetHashCode() : 0);
                hash = hash * 397 ^ (UserIdentity != null ? UserIdentity.GetHashCode() : 0);
                hash = hash * 397 ^ LastActivityDate.GetHashCode();
                // The category is folded in last. A null category adds 0, the same as the other
                // nullable values.
                return hash * 397 ^ ClientCategory.GetHashCode();
            }
        }

        /// <summary>
        /// Check whether the current <see cref="Client"/> instance's details is equal to another <see cref="Client"/> instance's details.
        /// </summary>
        /// <param name="other">An <see cref="Client"/> instance to compare with this instance.</param>
        /// <returns><c>true</c> if the current instance is equal to the <paramref name="other"/> parameter; otherwise, <c>false</c>.</returns>
        protected bool Equals(Client other)
        {
            // The static string.Equals is ordinal and treats two nulls as equal. The nullable date
            // and category also compare equal when both are null. The && chain stops at the first
            // field that differs.
            return DictionaryEqualityComparer.Equals(details, other.details) &&
                   ID.Equals(other.ID) &&
                   string.Equals(Type, other.Type) &&
                   string.Equals(Version, other.Version) &&
                   string.Equals(DeviceName, other.DeviceName) &&
                   string.Equals(DeviceModel, other.DeviceModel) &&
                   string.Equals(OSType, other.OSType) &&
                   string.Equals(OSVersion, other.OSVersion) &&
                   string.Equals(OSDisplayName, other.OSDisplayName) &&
                   string.Equals(UserDisplayName, other.UserDisplayName) &&
                   string.Equals(UserIdentity, other.UserIdentity) &&
                   LastActivityDate.Equals(other.LastActivityDate) &&
                   ClientCategory == other.ClientCategory;
        }

        #endregion

        #region Utilities

        private static Dictionary<TKey, TValue> Copy<TKey, TValue>(Dictionary<TKey, TValue> source)
        {
            // Builds a new dictionary with the same key and value pairs, using the default
            // comparer for TKey. A null source gives null, which is why both the constructor and
            // Details can pass the field through without their own null checks.
            return source != null ? new Dictionary<TKey, TValue>(source) : null;
        }

        #endregion
    }
}

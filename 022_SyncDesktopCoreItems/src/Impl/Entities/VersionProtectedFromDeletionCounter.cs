/*
 * Keeps one running count per VersionProtectedFromDeletion value, so callers can ask whether any
 * counted item has a given value, or whether all of them share it, without rescanning the items.
 * Add and Remove adjust one count, Update moves one item from its old value to its new one, and
 * Reset zeroes all four. Unknown enum values throw ArgumentOutOfRangeException in every method
 * that takes a value.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Impl.Services;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    /// <summary>
    /// A specialized counter of <see cref="VersionProtectedFromDeletion"/> values.
    /// </summary>
    internal sealed class VersionProtectedFromDeletionCounter : IValueCounter<VersionProtectedFromDeletion>
    {
        /// <summary>
        /// One counter per enum member; each is expected to stay at zero or above, which Remove
        /// asserts.
        /// </summary>
        private int noneCount;
        private int localCount;
        private int serverCount;
        private int bothCount;

        public bool Has(VersionProtectedFromDeletion value)
        {
            switch (value)
            {
                case VersionProtectedFromDeletion.None:
                    return noneCount > 0;
                case VersionProtectedFromDeletion.Local:
                    return localCount > 0;
                case VersionProtectedFromDeletion.Server:
                    return serverCount > 0;
                case VersionProtectedFromDeletion.Both:
                    return bothCount > 0;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), $"Value '{value}' is not supported");
            }
        }

        public bool All(VersionProtectedFromDeletion value)
        {
            switch (value)
            {
                case VersionProtectedFromDeletion.None:
                    // The checked count only needs to be non-negative, so the answer turns on the
                    // other three being zero. With nothing counted, All returns true for every
                    // value; with none 2 and the rest 0, All(None) is true and All(Local) is
                    // false.
                    return noneCount >= 0 && localCount == 0 && serverCount == 0 && bothCount == 0;
                case VersionProtectedFromDeletion.Local:
                    return localCount >= 0 && noneCount == 0 && serverCount == 0 && bothCount == 0;
                case VersionProtectedFromDeletion.Server:
                    return serverCount >= 0 && noneCount == 0 && localCount == 0 && bothCount == 0;
                case VersionProtectedFromDeletion.Both:
                    return bothCount >= 0 && noneCount == 0 && localCount == 0 && serverCount == 0;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), $"Value '{value}' is not supported");
            }
        }

        public void Add(VersionProtectedFromDeletion value)
        {
            switch (value)
            {
                case VersionProtectedFromDeletion.None:
                    noneCount++;
                    break;
                case VersionProtectedFromDeletion.Local:
                    localCount++;
                    break;
                case VersionProtectedFromDeletion.Server:
                    serverCount++;
                    break;
                case VersionProtectedFromDeletion.Both:
                    bothCount++;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), $"Value '{value}' is not supported");
            }
        }

        /// <summary>
        /// Removes before adding, so an item moving from Local to Both leaves localCount one lower
        /// and bothCount one higher, with the total unchanged.
        /// </summary>
        public void Update(VersionProtectedFromDeletion oldValue, VersionProtectedFromDeletion newValue)
        {
            Remove(oldValue);
            Add(newValue);
        }

        public void Remove(VersionProtectedFromDeletion value)
        {
            switch (value)
            {
                case VersionProtectedFromDeletion.None:
                    noneCount--;
                    break;
                case VersionProtectedFromDeletion.Local:
                    localCount--;
                    break;
                case VersionProtectedFromDeletion.Server:
                    serverCount--;
                    break;
                case VersionProtectedFromDeletion.Both:
                    bothCount--;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), $"Value '{value}' is not supported");
            }

            // The checks run after the decrement, so removing a value that was never added drops
            // its count to -1 before the assert sees it.
            Guard.Assert(noneCount >= 0, "noneCount >= 0");
            Guard.Assert(localCount >= 0, "localCount >= 0");
            Guard.Assert(serverCount >= 0, "serverCount >= 0");
            Guard.Assert(bothCount >= 0, "bothCount >= 0");
        }

        /// <summary>
        /// Zeroes every count, as if nothing had been added.
        /// </summary>
        public void Reset()
        {
            noneCount = 0;
            localCount = 0;
            serverCount = 0;
            bothCount = 0;
        }
    }
}

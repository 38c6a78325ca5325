/*
 * Carries a request to index one local item: its key, its depth, and two optional completion
 * listeners, a delegate given at construction and the IndexingCompleted event. OnIndexingComplete
 * notifies both listeners. ReplaceIndexingCompleted hooks this request onto another request's
 * event, so that the other request's completion also completes this one. Equality uses the
 * concrete type, the key and the depth, so requests that differ only in listeners or the immediate
 * flag compare equal.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Events;

namespace Sync.Desktop.Core.Items.Indexing
{
    /// <summary>A request to index a local item (and, by its depth, its contents).</summary>
    public class LocalIndexingRequest : IEquatable<LocalIndexingRequest>
    {
        private Action<LocalItemKey, bool> indexingCompletedDelegate;

        public LocalIndexingRequest(LocalItemKey itemKey, IndexingDepth? indexingDepth = null, Action<LocalItemKey, bool> indexingCompleted = null)
        {
            Guard.NotNull(itemKey, "itemKey");

            ItemKey = itemKey;
            // When no depth is given, a folder key gets Complete and any other key gets ItemOnly.
            IndexingDepth = indexingDepth ?? (itemKey.Type == Sync.Common.Entities.FileSystem.FileSystemEntryType.Folder ? IndexingDepth.Complete : IndexingDepth.ItemOnly);
            indexingCompletedDelegate = indexingCompleted;
        }

        /// <summary>
        /// Passes a null depth so that the type-based default applies.
        /// </summary>
        public LocalIndexingRequest(LocalItemKey key, Action<LocalItemKey, bool> indexItemAction)
            : this(key, null, indexItemAction)
        {
        }

        public event EventHandler<IndexingCompletedEventArgs> IndexingCompleted;

        public LocalItemKey ItemKey { get; private set; }

        public IndexingDepth IndexingDepth { get; private set; }

        public bool IsShouldBeProcessedImmediately { get; set; }

        /// <summary>
        /// True if either the delegate or at least one event handler is present.
        /// </summary>
        public bool HasSubscribers => IndexingCompleted != null || indexingCompletedDelegate != null;

        public void OnIndexingComplete(bool successfull)
        {
            // The delegate runs first, then the event; both receive the same key and result flag.
            indexingCompletedDelegate?.Invoke(ItemKey, successfull);
            IndexingCompleted?.Invoke(this, new IndexingCompletedEventArgs(ItemKey, successfull));
        }

        /// <summary>Lets the completion of <paramref name="request"/>, which is indexed in place of this one, complete this request.</summary>
        public void ReplaceIndexingCompleted(LocalIndexingRequest request)
        {
            Guard.NotNull(request, "request");

            // Subscribing to its own event would make OnIndexingComplete call itself without end.
            if (!ReferenceEquals(request, this))
            {
                // Each call adds another handler, so replacing with the same request twice
                // completes this one twice.
                request.IndexingCompleted += (sender, args) => OnIndexingComplete(args.Successfull);
            }
        }

        public static bool operator ==(LocalIndexingRequest left, LocalIndexingRequest right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(LocalIndexingRequest left, LocalIndexingRequest right)
        {
            return !Equals(left, right);
        }

        public bool Equals(LocalIndexingRequest other)
        {
            // The GetType comparison means a subclass request never equals a base request with the
            // same key and depth.
            return !ReferenceEquals(null, other) && other.GetType() == GetType() && ItemKey.Equals(other.ItemKey) && IndexingDepth == other.IndexingDepth;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LocalIndexingRequest);
        }

        public override int GetHashCode()
        {
            // Hashes the same fields that Equals compares, so equal requests hash alike.
            return (ItemKey.GetHashCode() * 397) ^ (int)IndexingDepth;
        }

        public override string ToString() => $"{GetType().Name}: {ItemKey}, Depth: {IndexingDepth}";
    }
}

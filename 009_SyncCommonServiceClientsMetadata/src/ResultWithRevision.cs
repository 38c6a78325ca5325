/*
 * Pairs a result value of any type with a long revision number, both fixed at construction.
 */
namespace Sync.Common.ServiceClients.Metadata
{
    public class ResultWithRevision<T>
    {
        public ResultWithRevision(T value, long revision)
        {
            this.Value = value;
            this.Revision = revision;
        }

        public T Value { get; private set; }

        public long Revision { get; private set; }
    }
}

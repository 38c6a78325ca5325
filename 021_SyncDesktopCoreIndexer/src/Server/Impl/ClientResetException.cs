/*
 * An exception with no data; ServerIndexer.Index catches it, raises ClientResetRequested and
 * suspends indexing.
 */
using System;


namespace Sync.Desktop.Core.Indexer.Server.Impl
{
    public class ClientResetException : Exception
    {
        public ClientResetException()
        {
        }
    }
}

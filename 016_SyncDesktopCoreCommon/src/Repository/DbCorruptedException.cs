using System;
using System.Data.Common;
using System.Runtime.Serialization;

namespace Sync.Desktop.Core.Common.Repository
{
    /// <summary>
    /// Exception is thrown when database is not available due to corruption and etc.
    /// </summary>
    [Serializable]
    public class DbCorruptedException : DbException
    {
        /// <summary>
        /// Initializes a new instance of <see> <cref>DbCorruptedException</cref> </see> class.
        /// </summary>
        public DbCorruptedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see> <cref>DbCorruptedException</cref> </see> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public DbCorruptedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see> <cref>DbCorruptedException</cref> </see> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="inner">The inner exception.</param>
        public DbCorruptedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see> <cref>DbCorruptedException</cref> </see> class.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected DbCorruptedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

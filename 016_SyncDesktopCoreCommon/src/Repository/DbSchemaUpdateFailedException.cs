using System;
using System.Data.Common;
using System.Runtime.Serialization;

namespace Sync.Desktop.Core.Common.Repository
{
    /// <summary>
    /// The DbSchemaUpdateFailedException class.
    /// </summary>
    [Serializable]
    public class DbSchemaUpdateFailedException : DbException
    {
        /// <summary>
        /// Initializes a new instance of <see> <cref>DbSchemaUpdateFailedException</cref> </see> class.
        /// </summary>
        public DbSchemaUpdateFailedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see> <cref>DbSchemaUpdateFailedException</cref> </see> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public DbSchemaUpdateFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see> <cref>DbSchemaUpdateFailedException</cref> </see> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="inner">The inner exception.</param>
        public DbSchemaUpdateFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see> <cref>DbSchemaUpdateFailedException</cref> </see> class.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected DbSchemaUpdateFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

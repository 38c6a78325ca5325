using System;
using System.Collections.Generic;
using System.Data;
using Sync.Common.Contracts;
using Sync.Common.Utils;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
    /// <summary>
    /// Wrapper class for IDataReader class.
    /// </summary>
    public class DataReaderWrapper : IDisposable
    {
        private readonly IDataReader reader;

        private Dictionary<string, int> columnNamesCache;

        /// <summary>
        /// Initializes a new instance of <see> <cref>DataReaderWrapper</cref> </see> class.
        /// </summary>
        /// <param name="reader">The data reader to wrap.</param>
        public DataReaderWrapper(IDataReader reader)
        {
            Guard.NotNull(reader, "reader");

            this.reader = reader;
        }

        /// <summary>
        /// Gets the data reader instance.
        /// </summary>
        public IDataReader Reader
        {
            get { return reader; }
        }

        /// <summary>
        /// Reads the next record.
        /// </summary>
        /// <returns>True in case of record obtained; otherwise false.</returns>
        public bool Read()
        {
            return Reader.Read();
        }

        /// <summary>
        /// Get column value as DateTime.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <returns><see> <cref>DateTime</cref> </see> value.</returns>
        public DateTime GetDateTime(string name)
        {
            Guard.NotNull(name, "name");

            int columnIndex = GetColumnIndex(name);
            object value = reader[columnIndex];
            return value != DBNull.Value ? new DateTime((Int64)value, DateTimeKind.Utc) : DateTimes.MinValueUtc;
        }

        /// <summary>
        /// Gets <see> <cref>string</cref> </see> array from column of fields joined with separator (ex: "UUID1,UUID2,UUID3").
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <param name="separator">The separator.</param>
        /// <returns><see> <cref>string</cref> </see> array from specified column converted by specified separator.</returns>
        public string[] GetStringArrayFromJoinedString(string name, char separator)
        {
            Guard.NotNull(name, "name");

            int columnIndex = GetColumnIndex(name);
            object value = reader[columnIndex];
            return value != DBNull.Value ? ((string)value).Split(separator) : null;
        }

        /// <summary>
        /// Returns read value at a specified column.
        /// </summary>
        /// <typeparam name="T">The requested value runtime type.</typeparam>
        /// <param name="name">The column name.</param>
        /// <returns>The value or default in case of null.</returns>
        public T GetValue<T>(string name)
        {
            Guard.NotNull(name, "name");

            int columnIndex = GetColumnIndex(name);
            var value = reader[columnIndex];

            if (value == DBNull.Value)
            {
                return default(T);
            }

            Type underlyingType = Nullable.GetUnderlyingType(typeof(T));
            if (underlyingType != null)
            {
                return (T)Convert.ChangeType(value, underlyingType);
            }

            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Disposes the data reader instance.
        /// </summary>
        public void Dispose()
        {
            reader.Dispose();
        }

        private int GetColumnIndex(string name)
        {
            EnsureColumnNamesCache();
            return columnNamesCache[name];
        }

        private void EnsureColumnNamesCache()
        {
            if (columnNamesCache == null)
            {
                columnNamesCache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    columnNamesCache[reader.GetName(i)] = i;
                }
            }
        }
    }
}

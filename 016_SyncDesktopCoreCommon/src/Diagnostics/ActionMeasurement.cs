/*
 * Base class for measurements that report when disposed: wrapping work in a using block makes
 * Dispose call the subclass's WriteStatus, which formats a message and passes it to Write. Write
 * drops every message unless EnableMessages is set, then sends it to Trace, on by default, and to
 * Debug, off by default.
 */
using System;
using System.Diagnostics;

namespace Sync.Desktop.Core.Common.Diagnostics
{
    public abstract class ActionMeasurement : IDisposable
    {
        protected ActionMeasurement()
        {
            WriteToDebug = false;
            WriteToTrace = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the Debug and Trace defaults are set
        /// before the caller's values.
        /// </summary>
        protected ActionMeasurement(string name, bool enableMessages = false, long processedItems = 0) : this()
        {
            Name = name;
            EnableMessages = enableMessages;
            ProcessedItems = processedItems;
        }

        public bool EnableMessages { get; set; }

        public string Name { get; set; }

        public long ProcessedItems { get; set; }

        public bool WriteToDebug { get; set; }

        public bool WriteToTrace { get; set; }

        /// <summary>
        /// Subclasses capture their end values before calling this, because WriteStatus runs here.
        /// </summary>
        public virtual void Dispose()
        {
            WriteStatus();
        }

        public abstract void WriteStatus();

        protected void Write(string message)
        {
            if (!EnableMessages)
            {
                return;
            }

            if (WriteToDebug)
            {
                Debug.WriteLine(message);
            }

            if (WriteToTrace)
            {
                Trace.WriteLine(message);
            }
        }
    }
}

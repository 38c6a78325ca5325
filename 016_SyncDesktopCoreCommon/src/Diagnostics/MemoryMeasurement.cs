/*
 * Measures the memory an action uses, as managed heap size and as process working set, sampling
 * once at construction and again at Dispose. Every managed sample forces a full garbage collection
 * first, so the figures exclude garbage. Until Dispose runs, the delta properties take live
 * samples; afterwards they use the stored end values. WriteStatus then reports both deltas in
 * megabytes, plus an average per item.
 */
using System;
using System.Diagnostics;

namespace Sync.Desktop.Core.Common.Diagnostics
{
    public class MemoryMeasurement : ActionMeasurement
    {
        private readonly long startManagedMemoryUsage;
        private readonly long startProcessMemoryUsage;
        private long endManagedMemoryUsage;
        private long endProcessMemoryUsage;

        public MemoryMeasurement() : this("MemoryMeasurement")
        {
        }

        public MemoryMeasurement(string name, bool enableMessages = false, long processedItems = 0)
            : base(name, enableMessages, processedItems)
        {
            // Passing true makes GetTotalMemory collect garbage before measuring, so construction
            // waits for a full collection.
            startManagedMemoryUsage = GC.GetTotalMemory(true);
            // A failed working-set read is swallowed and leaves the start at 0, so the process
            // delta then equals the whole working set.
            try
            {
                startProcessMemoryUsage = Process.GetCurrentProcess().WorkingSet64;
            }
            catch
            {
            }
        }

        public double AverageItemSize
        {
            get
            {
                // Returns -1 when no average is meaningful. Otherwise, for example, 2,000,000
                // bytes over 1,000 items gives 2000. Before Dispose, each call to
                // ManagedMemoryUsedForAction forces another collection.
                if (ProcessedItems == 0 || ManagedMemoryUsedForAction == 0)
                {
                    return -1;
                }

                return ManagedMemoryUsedForAction/(double) ProcessedItems;
            }
        }

        public long ManagedMemoryUsedForAction
        {
            get
            {
                // An end value of 0 means Dispose has not run yet, so a fresh sample is taken. The
                // result can be negative if memory was freed.
                return (endManagedMemoryUsage > 0 ? endManagedMemoryUsage : GC.GetTotalMemory(true)) -
                       startManagedMemoryUsage;
            }
        }

        public long ProcessMemoryUsedForAction
        {
            get
            {
                try
                {
                    return (endProcessMemoryUsage > 0 ? endProcessMemoryUsage : Process.GetCurrentProcess().WorkingSet64)
                           - startProcessMemoryUsage;
                }
                catch
                {
                    return -1;
                }
            }
        }

        public override void Dispose()
        {
            // These samples are taken before base.Dispose, so WriteStatus reports the stored end
            // values.
            endManagedMemoryUsage = GC.GetTotalMemory(true);
            try
            {
                endProcessMemoryUsage = Process.GetCurrentProcess().WorkingSet64;
            }
            catch
            {
            }

            base.Dispose();
        }

        public override void WriteStatus()
        {
            var message = string.Format("{0}: Managed Δ {1:N2} mb. Process Δ {2:N2} mb",
                Name,
                ManagedMemoryUsedForAction/(1024d*1024d),
                ProcessMemoryUsedForAction/(1024d*1024d));

            // The average is appended only when both the item count and the memory growth are
            // positive, so zero or negative growth never prints a per-item figure.
            if (ProcessedItems > 0 && ManagedMemoryUsedForAction > 0)
            {
                message += string.Format(" AvgSize: {0:N0} bytes per item", AverageItemSize);
            }

            Write(message);
        }
    }
}

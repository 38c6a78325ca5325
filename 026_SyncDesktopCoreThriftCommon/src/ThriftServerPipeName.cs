/*
 * Builds the Thrift server's pipe name from the kernel object namespace and instance ID. It adds
 * the current process's session ID only when the namespace is Session; for any other namespace it
 * passes null.
 */
namespace Sync.Desktop.Core.Thrift.Common
{
    using System.Diagnostics;

    using Sync.Desktop.Core.Common.Interprocess;

    public static class ThriftServerPipeName
    {
        public static string GetPipeName(KernelObjectNamespace kernelObjectNamespace, string instanceID)
        {
            var builder = IpcObjectNameBuilder.Create("Pipe");

            string sessionID = kernelObjectNamespace == KernelObjectNamespace.Session ? ThriftServerPipeName.GetCurrentSessionID() : null;

            return builder
                .WithKernelObjectNamespace(kernelObjectNamespace)
                .WithSessionID(sessionID)
                .WithInstanceID(instanceID)
                .Build();
        }

        /// <summary>
        /// Returns session ID of the caller that initiated this process.
        /// </summary>
        private static string GetCurrentSessionID()
        {
            // Returns the running process's SessionId as a decimal string.
            return Process.GetCurrentProcess().SessionId.ToString();
        }
    }
}

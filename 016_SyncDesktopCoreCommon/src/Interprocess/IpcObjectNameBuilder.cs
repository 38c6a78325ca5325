/*
 * Fluent builder for names of cross-process kernel objects. The caller picks a base name and can
 * then set a namespace, a session ID and an instance ID; Build joins them. The result is the
 * namespace prefix, the application name and the base name with no separator between them. After
 * that come "_" and the session ID, then "_" and the instance ID, each only when it is non-empty.
 */
namespace Sync.Desktop.Core.Common.Interprocess
{
    using System.Text;

    using Sync.Common.Contracts;

    public class IpcObjectNameBuilder
    {
        private readonly string name;

        private KernelObjectNamespace kernelObjectNamespace;

        private string sessionID;

        private string instanceID;

        private IpcObjectNameBuilder(string name)
        {
            Guard.NotNullOrEmpty(name, "name");

            this.name = name;
            // None adds an empty prefix in Build.
            this.kernelObjectNamespace = KernelObjectNamespace.None;
        }

        public static IpcObjectNameBuilder Create(string name)
        {
            Guard.NotNullOrEmpty(name, "name");

            return new IpcObjectNameBuilder(name);
        }

        /// <summary>
        /// A call with a single string binds to the other overload and uses the name as written.
        /// This overload runs string.Format, so any braces in the format must match the args.
        /// </summary>
        public static IpcObjectNameBuilder Create(string format, params object[] args)
        {
            Guard.NotNullOrEmpty(format, "format");

            return new IpcObjectNameBuilder(string.Format(format, args));
        }

        public IpcObjectNameBuilder WithKernelObjectNamespace(KernelObjectNamespace kernelObjectNamespace)
        {
            this.kernelObjectNamespace = kernelObjectNamespace;

            return this;
        }

        public IpcObjectNameBuilder WithSessionID(string sessionID)
        {
            this.sessionID = sessionID;

            return this;
        }

        public IpcObjectNameBuilder WithInstanceID(string instanceID)
        {
            this.instanceID = instanceID;

            return this;
        }

        public string Build()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder
                .Append(this.kernelObjectNamespace.GetPrefix())
                .Append(Sync.Desktop.Resources.CommonResources.ApplicationName)
                .Append(this.name);

            if (!string.IsNullOrEmpty(this.sessionID))
            {
                stringBuilder.AppendFormat("_{0}", this.sessionID);
            }

            if (!string.IsNullOrEmpty(this.instanceID))
            {
                stringBuilder.AppendFormat("_{0}", this.instanceID);
            }

            return stringBuilder.ToString();
        }
    }
}

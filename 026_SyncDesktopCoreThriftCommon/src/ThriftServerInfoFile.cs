/*
 * Reads and writes a small text file of Key=Value lines that describe a running Thrift server.
 * WriteServerInfo replaces the whole file with the port, both protocol versions and the process
 * ID. TryReadPort and TryReadPID parse the file back through LoadServerProperties and report
 * failure by returning false instead of throwing. Clear deletes the file.
 */
namespace Sync.Desktop.Core.Thrift.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Sync.Common.Contracts;
    using Sync.Common.Utils.Extensions;

    public class ThriftServerInfoFile
    {
        private readonly string filePath;

        public ThriftServerInfoFile(string filePath)
        {
            Guard.NotNullOrEmpty(filePath, "filePath");

            this.filePath = filePath;
        }

        public bool TryReadPort(out int port)
        {
            // The out value is set to 0 first, so callers get a defined value on every false
            // return.
            port = 0;

            if (!File.Exists(this.filePath))
            {
                return false;
            }

            // Any exception, such as a read error, a line with no '=' or a repeated key, becomes
            // false; a value that is not numeric also gives false through TryParse.
            try
            {
                string portText = this.LoadServerProperties().GetValueOrDefault("Port");
                if (portText != null && int.TryParse(portText, out port))
                {
                    return true;
                }
            }
            catch
            {
                // Ignore all exceptions and return false
            }

            return false;
        }

        public bool TryReadPID(out int pid)
        {
            pid = 0;

            if (!File.Exists(this.filePath))
            {
                return false;
            }

            try
            {
                string processIdText = this.LoadServerProperties().GetValueOrDefault("ProcessID");
                if (processIdText != null && int.TryParse(processIdText, out pid))
                {
                    return true;
                }
            }
            catch
            {
                // Ignore all exceptions and return false
            }

            return false;
        }

        public void WriteServerInfo(ThriftServerInfo tcpThriftServerInfo)
        {
            Guard.NotNull(tcpThriftServerInfo, "tcpThriftServerInfo");
            // The process ID and port must be positive; the protocol versions are written as
            // given, even when they are 0.
            Guard.Requires(tcpThriftServerInfo.ProcessId > 0, "tcpThriftServerInfo", "tcpThriftServerInfo.ProcessId > 0");
            Guard.Requires(tcpThriftServerInfo.Port > 0, "tcpThriftServerInfo", "tcpThriftServerInfo.Port > 0");

            var content = new Dictionary<string, object>();
            // Port is stored as text and the other values as boxed ints; both print the same
            // through the {0}={1} format.
            content["Port"] = tcpThriftServerInfo.Port.ToString();
            content["ShellExtensionsProtocolVersion"] = tcpThriftServerInfo.ShellExtensionsProtocolVersion;
            content["OfficePluginProtocolVersion"] = tcpThriftServerInfo.OfficePluginProtocolVersion;
            content["ProcessID"] = tcpThriftServerInfo.ProcessId;

            // FileMode.Create truncates any existing file, and FileShare.None blocks other opens
            // until the writer is disposed, so a reader that opens the file mid-write fails and
            // returns false.
            using (var stream = new FileStream(this.filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var writer = new StreamWriter(stream))
            {
                foreach (KeyValuePair<string, object> pair in content)
                {
                    writer.WriteLine("{0}={1}", pair.Key, pair.Value);
                }
            }
        }

        public void Clear()
        {
            if (File.Exists(this.filePath))
            {
                File.Delete(this.filePath);
            }
        }

        private Dictionary<string, string> LoadServerProperties()
        {
            // Blank lines are dropped, and each line is trimmed and split at its first '=' only,
            // so "Key=a=b" gives key "Key" and value "a=b". Keys are matched case-sensitively.
            return File.ReadAllLines(this.filePath)
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .Select(l => l.Trim())
                .Select(l => l.Split(new[] { '=' }, 2))
                .Select(tokens => new KeyValuePair<string, string>(tokens[0], tokens[1]))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }
    }
}

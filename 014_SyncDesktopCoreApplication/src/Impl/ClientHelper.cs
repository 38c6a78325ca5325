using System;
using System.Collections.Generic;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Application.Impl
{
    public static class ClientHelper
    {
        /// <summary>
        /// Gets the OS type for the client.
        /// </summary>
        public static string GetOSType()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                    return "windows";

                case PlatformID.Unix:
                case PlatformID.MacOSX:
                    return "macosx";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the OS version for the client.
        /// </summary>
        public static string GetOSVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }

        /// <summary>
        /// Gets the client machine name. This may be null.
        /// </summary>
        public static string GetMachineName()
        {
            try
            {
                return Environment.MachineName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the additional client details as a dictionary.
        /// </summary>
        public static Dictionary<string, string> GetClientDetails()
        {
            return new Dictionary<string, string>()
            {
                { "os_service_pack"  , Environment.OSVersion.ServicePack },
                { "os_64bit"         , Environment.Is64BitOperatingSystem.ToLowerString() },
                { "net_version"      , Environment.Version.ToString() }                
            };
        }
    }
}

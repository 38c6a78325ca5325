/*
 * Builds a new dictionary with three details about the running system: the OS service pack,
 * whether the OS is 64-bit as a lowercase string, and the .NET runtime version. GetClientDetails
 * is virtual, so a subclass can replace or extend it.
 */
using System.Collections.Generic;
using System;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Application.Impl
{
    public class DefaultClientDetailsProvider : IClientDetailsProvider
    {
        public virtual Dictionary<string, string> GetClientDetails()
        {
            var env = System.Environment.OSVersion;
            return new Dictionary<string, string>
            {
                {"os_service_pack", env.ServicePack},
                {"os_64bit", Environment.Is64BitOperatingSystem.ToLowerString()},
                {"net_version", System.Environment.Version.ToString()},
            };
        }
    }
}

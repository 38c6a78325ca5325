/*
 * Reads the machine GUID that Windows stores under HKLM\SOFTWARE\Microsoft\Cryptography and
 * returns it as the device ID.
 */
using Microsoft.Win32;
using System;

namespace Sync.Common.Utils.SystemInfo
{
    public class WindowsDeviceIDProvider : IDeviceIDProvider
    {
        public string GetDeviceID()
        {
            // Choosing the view by the OS, not the process, keeps a 32-bit process from reading
            // the redirected registry.
            var registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            using (var microsoftKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            using (var cryptographyKey = microsoftKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                // ReSharper disable once PossibleNullReferenceException
                return (string)cryptographyKey.GetValue("MachineGuid");
            }
        }
    }
}

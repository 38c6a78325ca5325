/*
 * Reads the hardware platform UUID from the IOKit registry root through P/Invoke and returns it as
 * the device ID. If the registry root cannot be opened, it returns a fixed fallback string
 * instead. The CoreFoundation property and the IOKit object are both released after the UUID has
 * been copied into a managed string.
 */
using System;
using System.Runtime.InteropServices;
using CoreFoundation;
using Sync.Common.Utils.SystemInfo;

namespace Sync.Desktop.Mac.Common
{
    public class MacDeviceIDProvider : IDeviceIDProvider
    {
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit",
            CharSet = CharSet.Ansi)]
        static extern int IORegistryEntryFromPath(
            IntPtr masterPort,
            string path);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        static extern void IOObjectRelease(
            int obj);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        static extern void CFRelease(
            IntPtr obj);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        static extern IntPtr IORegistryEntryCreateCFProperty(
            int entry,
            IntPtr propertyName,
            IntPtr allocator,
            int options);

        public string GetDeviceID()
        {
            // Opens the root entry of the IOService plane; a zero handle means the lookup failed.
            var ioRegistryRoot = IORegistryEntryFromPath(IntPtr.Zero, "IOService:/");
            if (ioRegistryRoot != default(int))
            {
                // Under the CoreFoundation Create rule, the returned property is owned by the
                // caller, so it must be released with CFRelease.
                var property =
                        IORegistryEntryCreateCFProperty(ioRegistryRoot, new CFString("IOPlatformUUID").Handle,
                            IntPtr.Zero, 0);
                // The UUID is copied into a managed string before CFRelease frees the underlying
                // object.
                var uuid = new CFString(property).ToString();
                CFRelease(property);
                IOObjectRelease(ioRegistryRoot);
                return uuid;
            }
            // Used when the registry root could not be opened.
            return "undefined-mac";
        }
    }
}

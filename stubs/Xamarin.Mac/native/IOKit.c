/* Stands in for macOS's IOKit framework (/System/Library/Frameworks/IOKit.framework/IOKit), which this machine
   does not have: the three calls of 028's MacDeviceIDProvider, each finding nothing (0), so the provider takes
   its "undefined-mac" branch. Built by 028's project into libIOKit.so beside Sync.Desktop.Mac.Common.dll, which
   Sync.Desktop.Mac.Common.dll.config maps the framework path to (a Mono dllmap). */
int IORegistryEntryFromPath(void *masterPort, const char *path) { return 0; }
void IOObjectRelease(int obj) { }
void *IORegistryEntryCreateCFProperty(int entry, void *propertyName, void *allocator, int options) { return 0; }

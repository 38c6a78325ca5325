/*
 * Finds parent and child processes on Windows. It asks ntdll's NtQueryInformationProcess for the
 * basic process information block, whose InheritedFromUniqueProcessId field holds the parent's id.
 * GetChildProcesses walks every running process, looks up each one's parent and keeps those whose
 * parent id matches. Every Process object not returned is disposed here, so the caller owns only
 * the returned ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using NLog;

namespace Sync.Desktop.Core.Common.Diagnostics
{
    public static class ProcessUtils
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static Process[] GetChildProcesses(Process parent)
        {
            var childProcesses = new List<Process>();
            var processes = Process.GetProcesses();
            foreach (var process in processes)
            {
                try
                {
                    // Reading Handle can throw for processes this user may not open; such
                    // processes fall into the catch, are disposed and are logged.
                    var info = GetParentProcess(process.Handle);
                    // If the parent has exited, GetParentProcess returns null and reading Id
                    // throws; the catch logs that like any other failure.
                    var id = info.Id;
                    info.Dispose();

                    if (id == parent.Id)
                    {
                        childProcesses.Add(process);
                    }
                    else
                    {
                        process.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    process.Dispose();
                    Logger.Warn(ex, "Failed to get child process info");
                }
            }

            return childProcesses.ToArray();
        }

        public static Process GetParentProcess()
        {
            return GetParentProcess(Process.GetCurrentProcess().Handle);
        }

        /// <summary>
        /// Returns null on any failure, including an unknown id, whereas the handle overload lets a
        /// failed query throw Win32Exception.
        /// </summary>
        public static Process GetParentProcess(int id)
        {
            try
            {
                return GetParentProcess(Process.GetProcessById(id).Handle);
            }
            catch
            {
                return null;
            }
        }

        private static Process GetParentProcess(IntPtr handle)
        {
            var pbi = new ProcessInfo();
            int returnLength;
            // Information class 0 requests the basic information block that ProcessInfo mirrors
            // field for field; Marshal.SizeOf passes the struct's size, so its layout must match
            // the native one.
            var status = NtQueryInformationProcess(handle, 0, ref pbi, Marshal.SizeOf(pbi), out returnLength);
            if (status != 0)
            {
                throw new Win32Exception(status);
            }

            try
            {
                // A parent that has exited, or whose id is no longer live, makes GetProcessById
                // throw ArgumentException, so the method returns null.
                return Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32());
            }
            catch (ArgumentException)
            {
                // not found
                return null;
            }
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
            ref ProcessInfo processInformation, int processInformationLength, out int returnLength);

        /// <summary>
        /// Sequential layout keeps the six pointer-sized fields in declared order, matching the
        /// native structure on both 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessInfo
        {
            public IntPtr Reserved1;
            public IntPtr PebBaseAddress;
            public IntPtr Reserved2_0;
            public IntPtr Reserved2_1;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }
    }
}

/*
 * Adds a folder to the Finder sidebar favorites list and removes one by its display name, calling
 * the Launch Services shared-file-list C API through P/Invoke. Each public method opens the
 * ApplicationServices framework to read exported list constants, creates the favorites list, works
 * on it, and then releases every Core Foundation reference and closes the library in a finally
 * block. Failures, including zero handles turned into exceptions by EnsureObjectRecieved, are
 * logged and never reach the caller.
 */
using Foundation;
using NLog;
using ObjCRuntime;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Sync.Common.Contracts;

namespace Sync.Desktop.Mac
{
    public class FinderSideBarHelper
    {
        /// <summary>
        /// Minimal INativeObject wrapper, so a Core Foundation array of list item references can be
        /// read as managed objects whose Handle is passed back to the list functions.
        /// </summary>
        private class LSItemNativeHandler : INativeObject
        {
            private IntPtr handle;

            /// <summary>
            /// The (IntPtr, bool) shape lets the Xamarin runtime construct this wrapper for each
            /// array element. The bool is ignored, and a zero handle is rejected through
            /// Guard.Requires.
            /// </summary>
            public LSItemNativeHandler(IntPtr handle, bool parameter)
            {
                Guard.Requires(handle != IntPtr.Zero, "handle", "handle != IntPtr.Zero");

                this.handle = handle;
            }

            public IntPtr Handle
            {
                get
                {
                    return handle;
                }
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Loaded at run time with dlopen as well, because the list-type and insert-position
        /// constants are exported data symbols rather than functions.
        /// </summary>
        private const string ApplicationServicesDll = "/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices";
        private const string LaunchServicesDLL = "/System/Library/Frameworks/CoreServices.framework/Frameworks/LaunchServices.framework/LaunchServices";
        
        /// <summary>
        /// Only the display-name function is bound to the LaunchServices framework path; the other
        /// list functions use ApplicationServices.
        /// </summary>
        [DllImport (LaunchServicesDLL)]
        private static extern IntPtr LSSharedFileListItemCopyDisplayName (IntPtr inItem);

        [DllImport (ApplicationServicesDll)]
        private static extern IntPtr LSSharedFileListItemRemove (IntPtr inList, IntPtr item);
        
        [DllImport (ApplicationServicesDll)]
        private unsafe static extern IntPtr LSSharedFileListCopySnapshot(IntPtr inList, UInt32* outSnapshotSeed);

        [DllImport(ApplicationServicesDll)]
        private static extern IntPtr LSSharedFileListCreate(IntPtr inAllocator, IntPtr inListType, IntPtr listOptions);

        [DllImport(ApplicationServicesDll, CharSet=CharSet.Unicode)]
        private static extern void CFRelease(IntPtr cf);

        [DllImport(ApplicationServicesDll)]
        private static extern IntPtr LSSharedFileListInsertItemURL(IntPtr inList, IntPtr insertAfterThisItem,
                                                                   IntPtr inDisplayName, IntPtr inIconRef,
                                                                   IntPtr inURL, IntPtr inPropertiesToSet,
                                                                   IntPtr inPropertiesToClear);

        /// <summary>
        /// Inserts the URL at the top of the favorites list. The reference returned by the insert
        /// is released immediately, because only the side effect on the list is kept.
        /// </summary>
        public static void AddPathToFavorites(NSUrl path)
        {
            try
            {
                IntPtr ssList = IntPtr.Zero;
                IntPtr itemRef = IntPtr.Zero;
                IntPtr itemBeforeFirst = IntPtr.Zero;
                NSString kLSSharedFileListFavoriteItems = null;
                IntPtr ssLibHandle = IntPtr.Zero;

                try
                {
                    Logger.Info("Adding link to sync folder");

                    // The library handle is used only to read the two constants below and is
                    // closed in the finally block once the list work is done.
                    ssLibHandle = Dlfcn.dlopen (ApplicationServicesDll, 0);

                    kLSSharedFileListFavoriteItems = Dlfcn.GetStringConstant (ssLibHandle, "kLSSharedFileListFavoriteItems");
                    itemBeforeFirst = Dlfcn.GetIntPtr (ssLibHandle, "kLSSharedFileListItemBeforeFirst");

                    ssList = LSSharedFileListCreate (IntPtr.Zero, kLSSharedFileListFavoriteItems.Handle, IntPtr.Zero);
                    EnsureObjectRecieved (ssList);

                    // kLSSharedFileListItemBeforeFirst as the anchor places the new entry before
                    // all existing favorites.
                    itemRef = LSSharedFileListInsertItemURL (ssList, itemBeforeFirst, IntPtr.Zero, IntPtr.Zero, path.Handle, IntPtr.Zero, IntPtr.Zero);
                }
                finally
                {
                    // Every handle starts as IntPtr.Zero, so SafeRelease and SafeDlClose skip
                    // anything that was never obtained when an earlier step throws.
                    SafeRelease (itemRef);
                    SafeRelease (ssList);
                    SafeDlClose (ssLibHandle);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error while creating reference to sync folder");
            }
        }

        /// <summary>
        /// Matches favorites by display name, not by full path, so the caller passes only the final
        /// folder name.
        /// </summary>
        public static void RemovePathFromFavorites(string pathLastSegment)
        {
            RemovePathFromFavoritesUnSafe(pathLastSegment);
        }

        unsafe private static void RemovePathFromFavoritesUnSafe(string pathLastSegment)
        {
            try
            {
                IntPtr ssList = IntPtr.Zero;
                UInt32* num = (UInt32*)0;
                IntPtr listSnapshotRef = IntPtr.Zero;
                LSItemNativeHandler[] listSnapshot = null;
                IntPtr ssLibHandle = IntPtr.Zero;
                NSString kLSSharedFileListFavoriteItems = NSString.Empty;

                try
                {
                    Logger.Info("Removing link to syncfolder");

                    ssLibHandle = Dlfcn.dlopen (ApplicationServicesDll, 0);

                    kLSSharedFileListFavoriteItems = Dlfcn.GetStringConstant (ssLibHandle, "kLSSharedFileListFavoriteItems");

                    ssList = LSSharedFileListCreate (IntPtr.Zero, kLSSharedFileListFavoriteItems.Handle, IntPtr.Zero);
                    EnsureObjectRecieved (ssList);

                    // The snapshot is a retained copy of the list's current items, so it is
                    // released separately in the finally block.
                    listSnapshotRef = LSSharedFileListCopySnapshot (ssList, num);
                    EnsureObjectRecieved (listSnapshotRef);

                    listSnapshot = NSArray.ArrayFromHandle<LSItemNativeHandler> (listSnapshotRef);

                    // Comparison ignores case and stops at the first hit, so with pathLastSegment
                    // "Docs" an entry shown as "docs" is removed and any later "DOCS" entry stays.
                    for (int i = 0; i < listSnapshot.Count(); i++)
                    {
                        var itemRef = listSnapshot[i].Handle;
                        var displayNameRef = LSSharedFileListItemCopyDisplayName (itemRef);
                        var displayName = NSString.FromHandle (displayNameRef);
                        // Released right away, since its text has already been copied into the
                        // managed displayName string.
                        SafeRelease (displayNameRef);
                        if (string.Equals(displayName, pathLastSegment, StringComparison.InvariantCultureIgnoreCase))
                        {
                            LSSharedFileListItemRemove (ssList, itemRef);
                            break;
                        }
                    }
                }
                finally
                {
                    SafeRelease (listSnapshotRef);
                    SafeRelease (ssList);
                    SafeDlClose (ssLibHandle);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error while removing reference to sync folder");
            }
        }

        /// <summary>
        /// Turns a zero handle from a native create or copy call into an exception, which the
        /// caller's outer catch then logs.
        /// </summary>
        private static void EnsureObjectRecieved(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                throw new Exception("Handle for object is empty");
            }
        }

        /// <summary>
        /// Guards CFRelease against zero handles left over when setup stopped early.
        /// </summary>
        private static void SafeRelease(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {
                CFRelease (ptr);
            }
        }

        private static void SafeDlClose(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                Dlfcn.dlclose (handle);
            }
        }
    }
}

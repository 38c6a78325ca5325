/*
 * Serves the tray's images and one setting as static properties. Every image property returns the
 * same embedded Blank.ico, either as an Icon or converted to a Bitmap. HideFeedbackButton always
 * returns the text "False". Each read of BlankIcon opens the manifest resource stream again and
 * builds a new Icon, so every property read returns a new object.
 */
using System.Drawing;

namespace Sync.Desktop.Resources
{
    /// <summary>
    /// Images and settings of the tray application. Every image is the blank placeholder Blank.ico (embedded).
    /// </summary>
    public class TrayResources
    {
        /// <summary>
        /// Logical name of the embedded Blank.ico in the assembly.
        /// </summary>
        private const string BlankIconResourceName = "Sync.Desktop.Resources.Blank.ico";

        public static string HideFeedbackButton
        {
            // The setting is a string, not a bool, so callers get the text "False".
            get { return "False"; }
        }

        public static Bitmap ic_autorization_error
        {
            // Converts a newly loaded blank icon into a Bitmap on each read.
            get { return BlankIcon.ToBitmap(); }
        }

        public static Bitmap ic_presence_error
        {
            get { return BlankIcon.ToBitmap(); }
        }

        public static Bitmap ic_generic_error
        {
            get { return BlankIcon.ToBitmap(); }
        }

        public static Icon InProcessIcon1
        {
            get { return BlankIcon; }
        }

        public static Icon InProcessIcon2
        {
            get { return BlankIcon; }
        }

        public static Icon InProcessIcon3
        {
            get { return BlankIcon; }
        }

        public static Icon InProcessIcon4
        {
            get { return BlankIcon; }
        }

        public static Icon SyncedIcon
        {
            get { return BlankIcon; }
        }

        public static Icon PausedIcon
        {
            get { return BlankIcon; }
        }

        public static Icon OfflineIcon
        {
            get { return BlankIcon; }
        }

        public static Icon DownloadIcon
        {
            get { return BlankIcon; }
        }

        public static Icon UploadIcon
        {
            get { return BlankIcon; }
        }

        private static Icon BlankIcon
        {
            get
            {
                // The resource is looked up by its logical name in this class's own assembly, and
                // the stream is disposed when the using block ends.
                using (var stream = typeof(TrayResources).Assembly.GetManifestResourceStream(BlankIconResourceName))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}

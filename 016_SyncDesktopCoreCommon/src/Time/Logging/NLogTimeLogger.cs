/*
 * NLog layout renderer registered as "ApplicationTime" that writes the current time service
 * reading into a log line. The time service is held in a static field set by Initialize, so one
 * service is shared by every renderer instance.
 */
using System.Text;
using NLog;
using NLog.LayoutRenderers;


namespace Sync.Desktop.Core.Common.Time.Logging
{
    [LayoutRenderer("ApplicationTime")]
    public class NLogTimeLogger : LayoutRenderer
    {
        private static ITimeService timeService;

        #region LayoutRenderer implementation
        public static void Initialize(ITimeService timeService)
        {
            NLogTimeLogger.timeService = timeService;
        }

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // Before Initialize runs, the renderer writes nothing.
            if (timeService != null)
            {
                // Formats as days, a space, then hh:mm:ss with up to four fraction digits and
                // trailing zeros dropped; 1 day 2 h 3 min 4.25 s gives "1 02:03:04.25".
                builder.Append(timeService.GetCurrentTime().ToString("d\\ hh\\:mm\\:ss\\.FFFF"));
            }
        }

        #endregion
    }
}

namespace Sync.Desktop.Mac.Impl
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    public static class Converter
    {
        /// <summary>
        /// Tests if a double falls in the range of the Cocoa Min and Max Time.
        /// If it falls out of bounds of the minimum and maximum, it will convert to .NET's DateTime.MinValue and DateTime.MaxValue respectively.
        /// </summary>
        /// <returns>NSDate converted to .Net Format</returns>
        /// <param name="date">NSDate provided to test</param>
        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1404:CodeAnalysisSuppressionMustHaveJustification", Justification = "Data validated with if-statement.")]
        public static DateTime NSDateToDateTime(this Foundation.NSDate date)
        {
            double secondsSinceReference = date.SecondsSinceReferenceDate;

            if (secondsSinceReference < -63113904000d)
            {
                return DateTime.MinValue;
            }

            if (secondsSinceReference > 252423993599d)
            {
                return DateTime.MaxValue;
            }

            return (DateTime)date;
        }

        /// <summary>
        /// Converts DateTime to the NSDate with Utc as Kind.
        /// </summary>
        /// <returns>Converted DateTime with correct kind</returns>
        /// <param name="date">DateTime to convert</param>
        public static Foundation.NSDate DateTimeToNSDate(this DateTime date)
        {
            // A DateTime of unspecified kind is taken as Utc.
            if (date.Kind == DateTimeKind.Unspecified)
            {
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }

            return (Foundation.NSDate)date;
        }
    }
}

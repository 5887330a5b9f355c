/*
 * Shared date formats: long 12-hour with milliseconds, and short month/day/year.
 */
namespace EFR_Lib
{
    public class DateTimeHelper
    {
        public const string DateFormatLong = "MM/dd/yyyy hh:mm:ss.fff tt";
        public const string DateFormatShort = "M/d/yyyy";
    }
}

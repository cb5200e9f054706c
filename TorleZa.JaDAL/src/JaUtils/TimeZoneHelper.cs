using System;
using TimeZoneConverter;

namespace JaUtils
{
    /// <summary>
    /// Time-zone ids of the platform are IANA ids ("Europe/Paris"); TimeZoneConverter resolves them
    /// on Windows as well as on Linux.
    /// </summary>
    public static class TimeZoneHelper
    {
        public static TimeZoneInfo GetTimeZoneFromTzid(string tzid)
        {
            return TZConvert.GetTimeZoneInfo(tzid);
        }

        /// <summary>
        /// A Windows id gives its IANA id; an id that is already IANA (as TimeZoneInfo.Local.Id
        /// is on Linux) is returned as it is.
        /// </summary>
        public static string WindowsToIana(string windowsId)
        {
            string ianaId;
            return TZConvert.TryWindowsToIana(windowsId, out ianaId) ? ianaId : windowsId;
        }
    }

    /// <summary>
    /// The time zone of the cabinet being served, registered once its session is known.
    /// </summary>
    public static class JaTimeZone
    {
        public static TimeZoneInfo CabinetTimeZone { get; private set; } = TimeZoneInfo.Local;

        public static void RegisterCabinetTimeZone(string ianaId)
        {
            CabinetTimeZone = TimeZoneHelper.GetTimeZoneFromTzid(ianaId);
        }
    }

    /// <summary>
    /// Dates are stored in UTC and exchanged in the cabinet's local time.
    /// </summary>
    public static class TimeZoneExtension
    {
        public static DateTime ToCabinetLocale(this DateTime utc)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), JaTimeZone.CabinetTimeZone);
        }

        public static DateTime FromCabinetToUtc(this DateTime cabinetLocal)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(cabinetLocal, DateTimeKind.Unspecified), JaTimeZone.CabinetTimeZone);
        }
    }
}

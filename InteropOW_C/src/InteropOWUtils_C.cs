using System;
using System.Runtime.InteropServices;
using System.Text;

namespace InteropOW_C
{
    /// <summary>
    /// Helpers shared by the Btrieve wrappers: native memory, Windows-1252 text of the records and
    /// the date/hour codecs of the practice files (day = days since 01/01/1980, hour = HHMM with
    /// one digit per 4 bits).
    /// </summary>
    public static class InteropOWUtils_C
    {
        /// <summary>
        /// Text inside the records is Windows-1252.
        /// </summary>
        public static readonly Encoding RecordEncoding = Encoding.GetEncoding(1252);

        private static readonly DateTime DayReference = new DateTime(1980, 1, 1);

        [DllImport("libc", EntryPoint = "malloc_usable_size")]
        private static extern UIntPtr malloc_usable_size(IntPtr ptr);

        [DllImport("kernel32.dll", EntryPoint = "LocalSize")]
        private static extern UIntPtr LocalSize(IntPtr hMem);

        /// <summary>
        /// Zeroes a whole block allocated with Marshal.AllocHGlobal.
        /// </summary>
        public static void RAZNonManagedMem(IntPtr p)
        {
            if (p == IntPtr.Zero)
                return;
            bool unix = Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;
            long size = (long)(unix ? malloc_usable_size(p) : LocalSize(p)).ToUInt64();
            unsafe
            {
                byte* b = (byte*)p.ToPointer();
                for (long i = 0; i < size; i++)
                    b[i] = 0;
            }
        }

        /// <summary>
        /// Reads a text field of at most maxLen bytes, up to its first NUL, trimmed unless trim is
        /// false.
        /// </summary>
        public static unsafe string GetDefaultStringFromChars(sbyte* p, int maxLen, bool trim = true)
        {
            if (p == null || maxLen <= 0)
                return "";
            int len = 0;
            while (len < maxLen && p[len] != 0)
                len++;
            string str = RecordEncoding.GetString((byte*)p, len);
            return trim ? str.Trim() : str;
        }

        /// <summary>
        /// Writes a text field of size bytes: the text cut to size, the rest filled with NUL.
        /// </summary>
        public static unsafe void SetCharsFromString(sbyte* p, int size, string str)
        {
            byte[] bytes = RecordEncoding.GetBytes(str ?? "");
            for (int i = 0; i < size; i++)
                p[i] = (i < bytes.Length) ? (sbyte)bytes[i] : (sbyte)0;
        }

        /// <summary>
        /// Like Marshal.StringToHGlobalAnsi, but always Windows-1252 (the text of the records), so
        /// a text key compares with the stored bytes on every platform. Null gives IntPtr.Zero.
        /// </summary>
        public static IntPtr StringToHGlobal1252(string str)
        {
            if (str == null)
                return IntPtr.Zero;
            byte[] bytes = RecordEncoding.GetBytes(str);
            IntPtr p = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, p, bytes.Length);
            Marshal.WriteByte(p, bytes.Length, 0);
            return p;
        }

        /// <summary>
        /// Days since 01/01/1980 (0 before that date or for a null value).
        /// </summary>
        public static ushort DateTimeToDay(ValueType dt)
        {
            if (!(dt is DateTime))
                return 0;
            DateTime d = (DateTime)dt;
            if (d < DayReference)
                return 0;
            return (ushort)(d.Date - DayReference).Days;
        }

        public static ValueType DayToDateTime(ushort day)
        {
            return DayReference.AddDays(day);
        }

        /// <summary>
        /// Hour as HHMM with each digit on 4 bits: 14:35 gives 0x1435.
        /// </summary>
        public static ushort DateTimeToHour(ValueType dt)
        {
            if (!(dt is DateTime))
                return 0;
            DateTime d = (DateTime)dt;
            return (ushort)(((d.Hour / 10) << 12) | ((d.Hour % 10) << 8) | ((d.Minute / 10) << 4) | (d.Minute % 10));
        }

        public static ValueType HourToDateTime(ushort hour, ValueType date)
        {
            if (!(date is DateTime))
                return null;
            int iHeure = ((hour >> 12) * 10) + ((hour >> 8) & 0xF);
            int iMin = ((hour >> 4) & 0xF) * 10 + (hour & 0xF);
            return ((DateTime)date).Date.AddHours(iHeure).AddMinutes(iMin);
        }

        /// <summary>
        /// Duration in minutes.
        /// </summary>
        public static ushort TimeSpanToDuration(ValueType ts)
        {
            if (!(ts is TimeSpan))
                return 0;
            return (ushort)((TimeSpan)ts).TotalMinutes;
        }

        /// <summary>
        /// Date of the agenda settings written JJJAA: day of the year * 100 + year on two digits
        /// (15324 = 1st June 2024). Null when the value is not a date.
        /// </summary>
        public static ValueType DateJJJAAToDateTime(ushort jjjaa)
        {
            int day = jjjaa / 100;
            int year = 2000 + (jjjaa % 100);
            if (day < 1 || day > (DateTime.IsLeapYear(year) ? 366 : 365))
                return null;
            return new DateTime(year, 1, 1).AddDays(day - 1);
        }
    }
}

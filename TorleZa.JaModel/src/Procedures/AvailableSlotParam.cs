/*
 * Search input for free gaps: a start, a day count, a minimum gap length, a local-time hour
 * window, and fauteuil and day filters.
 */
using System;

using TorleZa.JaModel;

namespace TorleZa.JaModel.Procedures
{
    public class AvailableSlotParam
    {
        public DateTimeOffset StartAt { get; set; }
        public int NbOfDays { get; set; }
        public int GapMinLengthInMinutes { get; set; }
        public TimeSpan HourFrom_localeTime { get; set; }
        public TimeSpan HourTo_localeTime { get; set; }
        public int[]  FauteuilIds { get; set; }
        public int[] Days { get; set; }
    }
}

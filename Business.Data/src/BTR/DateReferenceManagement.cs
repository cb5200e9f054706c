using System;

namespace Business.Data.BTR
{
    /// <summary>
    /// Base for models that sync only records dated on or after a reference day.
    /// </summary>
    public abstract class DateReferenceManagement:
        BTRBaseModel
    {
        /// <summary>
        /// Date de référence, toute donnée qui est après cette date
        /// doit être synchronisé.
        /// </summary>
        public DateTime? SyncSinceWhen { get; private set; }
        /// <summary>
        /// Day-index form of the reference date, compared directly with the day keys in the files.
        /// </summary>
        public UInt16? SyncSinceWhenDayIndex { get; private set; }
        public abstract bool IsBeforeWanted(ref object index);
        /// <summary>
        /// A null date clears SyncSinceWhen but leaves any earlier day index in place, so filtering
        /// by day index still applies.
        /// </summary>
        protected void SetReferenceDate(DateTime? sinceWhen)
        {
            SyncSinceWhen = sinceWhen;
            if (sinceWhen != null)
                SyncSinceWhenDayIndex = InteropOW_C.InteropOWUtils_C.DateTimeToDay(sinceWhen);
        }
    }
}

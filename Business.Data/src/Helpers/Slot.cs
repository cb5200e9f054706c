/*
 * Describes a time slot in a room numbered by a byte. A new slot has room 0, and its start and end
 * are each set from separate reads of the current local time.
 */
using System;

namespace Business.Data.Helpers
{
    public class Slot
    {
        public byte Room { get; set; }
        public DateTime Starting { get; set; }
        public DateTime Stoping { get; set; }

        public Slot()
        {
            Room = 0;
            Starting = DateTime.Now;
            Stoping = DateTime.Now;
        }
    }
}

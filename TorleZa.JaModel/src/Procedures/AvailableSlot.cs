/*
 * One free gap on a fauteuil: its start, its end and its length in minutes.
 */
using System;

using TorleZa.JaModel;

namespace TorleZa.JaModel.Procedures
{
    public class AvailableSlot
    {
        public int FauteuilId { get; set; }
        public DateTime GapBeginsAt { get; set; }
        public DateTime GapEndsAt { get; set; }
        public int Gap_minutes { get; set; }
    }
}

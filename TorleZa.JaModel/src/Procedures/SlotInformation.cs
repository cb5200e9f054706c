/*
 * Asks about a fauteuil slot given in local time; the answer says whether it is open and whether a
 * special closing applies.
 */
using System;

using TorleZa.JaModel;

namespace TorleZa.JaModel.Procedures
{
    public class SlotInformationParam
    {
        public DateTime StartsAt_localtimezone { get; set; }
        public DateTime EndsAt_localtimezone { get; set; }
        public int FauteuilId { get; set; }
    }
    public class SlotInformation
    {
        public bool IsOpen { get; set; }
        public bool IsSpecialClosingTime { get; set; }
    }

}

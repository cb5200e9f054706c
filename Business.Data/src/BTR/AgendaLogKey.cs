/*
 * Holds two UInt16 values, JourRDV and JourLog, with public setters.
 */
using System;

namespace Business.Data.BTR
{
    public class AgendaLogKey
    {
        public UInt16 JourRDV { get; set; }
        public UInt16 JourLog { get; set; }
    }
}

/*
 * Contract for fetching the available slots in a period described by an AvailableSlotParam.
 */
using System.Collections.Generic;

using TorleZa.JaModel.Procedures;

namespace TorleZa.JaDAL
{
    public interface IAvailableSlotRepository
    {
        IList<AvailableSlot> GetAvailableSlotsInPeriod(AvailableSlotParam param);
    }
}

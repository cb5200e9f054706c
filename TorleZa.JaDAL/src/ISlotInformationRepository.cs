/*
 * Contract fetching one SlotInformation result for the given parameter object.
 */
using TorleZa.JaModel.Procedures;

namespace TorleZa.JaDAL
{
    public interface ISlotInformationRepository
    {
        SlotInformation GetSlotInformation(SlotInformationParam period);
    }
}

/*
 * Contract for a single call that manages cabinet entries from a parameter object.
 */
using TorleZa.JaModel.Procedures;

namespace TorleZa.JaDAL
{
    public interface IManageCabinetEntriesRepository
    {
        ManageCabinetEntries ManageCabinetEntries(ManageCabinetEntriesParam param);
    }
}

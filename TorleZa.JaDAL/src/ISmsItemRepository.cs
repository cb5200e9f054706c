/*
 * Typed repository for SmsItem, declaring no members beyond IGenericDataRepository<SmsItem>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface ISmsItemRepository : IGenericDataRepository<SmsItem>
    {
    }
}

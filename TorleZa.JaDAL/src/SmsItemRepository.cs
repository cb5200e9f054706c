/*
 * Declares the SmsItem repository, adding no members beyond GenericDataRepository<SmsItem>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public class SmsItemRepository : GenericDataRepository<SmsItem>, ISmsItemRepository
    {
    }
}

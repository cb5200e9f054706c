/*
 * Contract for a single call that manages the SMS stack from a parameter object.
 */
using TorleZa.JaModel.Procedures;

namespace TorleZa.JaDAL
{
    public interface ISmsManageStackRepository
    {
        SmsManageStack ManageSmsStack(SmsManageStackParam param);
    }
}

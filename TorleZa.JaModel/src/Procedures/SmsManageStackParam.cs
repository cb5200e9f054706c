/*
 * Empty parameter object, so the call takes no inputs.
 */
using TorleZa.JaModel;

namespace TorleZa.JaModel.Procedures
{
    public class SmsManageStackParam
    {      
    }

}

/*
 * Result that carries only the number of updates made.
 */
using TorleZa.JaModel;

namespace TorleZa.JaModel.Procedures
{
    public class SmsManageStack
    {      
        public int NbOfUpdates { get; set; }        
    }

}

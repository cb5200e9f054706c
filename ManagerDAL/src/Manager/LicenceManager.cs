/*
 * Checks a licence status by passing the given id to RequestHelper.getStatutLicence and returning
 * its answer.
 */
using System.Runtime.Serialization.Json;

namespace ManagerDAL.Manager
{
    public class LicenceManager
    {
        public static bool IfLicenceIsValid(string idBunny)
        {

            return ManagerDAL.RequestHelper.getStatutLicence(idBunny);

         
        }
    }
}

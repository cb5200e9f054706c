/*
 * Returns the client code that the business authentication helper gives for a null argument.
 */
namespace CYVORIA.Helpers
{
    public static class SyncAuthentificationHelper
    {

        public static string GetCabinetLicense()
        {
            return Business.Data.Sync.Helpers.AuthentificatioHelper.GetCodeClient(null);
        }
    }
}

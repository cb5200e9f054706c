using TorleZa.JaDAL.Diag;
using TorleZa.JaModel;
using TorleZa.JaModel.Procedures;
using System;

namespace TorleZa.JaDAL
{
	/// <summary>
	/// Classe concrète pour la gestion de la procédure stockée : sp_ManageCabinetEntries.
	/// </summary>
	public class ManageCabinetEntriesRepository : IManageCabinetEntriesRepository
    {
		/// <summary>
		/// Méthode pour exécuter la procédure stockée : sp_ManageCabinetEntries.
		/// </summary>
		/// <param name="param">le paramètre de la procédure stockée.</param>
        public ManageCabinetEntries ManageCabinetEntries(ManageCabinetEntriesParam param)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    return ctx.ManageCabinetEntries(param);
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

    }
}

using TorleZa.JaDAL.Diag;
using TorleZa.JaModel;
using TorleZa.JaModel.Procedures;
using System;

namespace TorleZa.JaDAL
{
	/// <summary>
	/// Classe concrète pour la gestion de la procédure stockée : sp_jaGetStatisticsBySlot.
	/// </summary>
    public class SlotInformationRepository : ISlotInformationRepository
    {
		/// <summary>
		/// Méthode pour exécuter la procédure stockée : sp_jaGetStatisticsBySlot.
		/// </summary>
		/// <param name="period">les périodes.</param>
        public SlotInformation GetSlotInformation(SlotInformationParam period)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    return ctx.GetSlotInformation(period);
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

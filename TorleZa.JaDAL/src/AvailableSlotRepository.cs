using TorleZa.JaDAL.Diag;
using TorleZa.JaModel;
using TorleZa.JaModel.Procedures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleZa.JaDAL
{
	/// <summary>
	/// Classe concrète pour la gestion de la procédure stockée : sp_GetAvailableSlotsInPeriod.
	/// </summary>
    public class AvailableSlotRepository : IAvailableSlotRepository
    {
		/// <summary>
		/// Méthode pour exécuter la procédure stockée : sp_GetAvailableSlotsInPeriod.
		/// </summary>
		/// <param name="param">le paramètre de la procédure stockée.</param>
        public IList<AvailableSlot> GetAvailableSlotsInPeriod(AvailableSlotParam param)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    return ctx.GetAvailableSlotsInPeriod(param).ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return new List<AvailableSlot>();
            }
        }
    }
}

using TorleZa.JaDAL.Diag;
using TorleZa.JaModel;
using TorleZa.JaModel.Procedures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleZa.JaDAL
{
	/// <summary>
	/// Classe concrète pour la gestion de la procédure stockée : sp_CabinetMissedAppointments.
	/// </summary>
	public class MissedAppointmentsRepository : IMissedAppointmentsRepository
    {
		/// <summary>
		/// Méthode pour exécuter la procédure stockée : sp_CabinetMissedAppointments.
		/// </summary>
		/// <param name="param">le paramètre de la procédure stockée.</param>
        public IList<MissedAppointments> GetMissedAppointments(MissedAppointmentsParam param)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    return  ctx.GetMissedAppointments(param).ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return new List<MissedAppointments>();
            }
        }

    }
}

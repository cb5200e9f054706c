using TorleZa.JaDAL.Diag;
using TorleZa.JaModel;
using TorleZa.JaModel.Procedures;
using System;

namespace TorleZa.JaDAL
{
	/// <summary>
	/// Classe concrète pour la gestion de la procédure stockée : sms_ManageOutOfDateStack.
	/// </summary>
    public class SmsManageStackRepository : ISmsManageStackRepository
    {
		/// <summary>
		/// Méthode pour exécuter la procédure stockée : sms_ManageOutOfDateStack.
		/// </summary>
		/// <param name="param">le paramètre de la procédure stockée.</param>
        public SmsManageStack ManageSmsStack(SmsManageStackParam param)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    return ctx.ManageOutOfDateSms(param);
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

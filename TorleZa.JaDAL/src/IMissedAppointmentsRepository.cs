/*
 * Contract returning the missed appointments that match a MissedAppointmentsParam.
 */
using System.Collections.Generic;
using TorleZa.JaModel.Procedures;

namespace TorleZa.JaDAL
{
    public interface IMissedAppointmentsRepository
    {
        IList<MissedAppointments> GetMissedAppointments(MissedAppointmentsParam param);
    }
}

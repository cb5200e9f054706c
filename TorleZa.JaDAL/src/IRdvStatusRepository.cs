/*
 * Read access to RdvStatus records, as a full list or by id.
 */
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IRdvStatusRepository
    {
        IList<RdvStatus> GetAll();
        RdvStatus GetByID(int rdvStatusId);
    }
}

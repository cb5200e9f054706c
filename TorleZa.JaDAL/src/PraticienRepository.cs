/*
 * Repository for Praticien entities that adds nothing to GenericDataRepository.
 */
using TorleZa.JaModel;


namespace TorleZa.JaDAL
{
    public class PraticienRepository : GenericDataRepository<Praticien>, IPraticienRepository
    {
    }
}

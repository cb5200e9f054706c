using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
	/// <summary>
	/// Classe concrète pour la gestion de l'entité RdvExtraWorkTime.
	/// </summary>
	public class RdvExtraWorkTimeRepository : GenericDataRepository<RdvExtraWorkTime>, IRdvExtraWorkTimeRepository
    {
    }
}

using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
	/// <summary>
	/// Classe concrète pour la gestion de l'entité RdvEvenementRecurrence.
	/// </summary>
	public class RdvEvenementRecurrenceRepository : GenericDataRepository<RdvEvenementRecurrence>, IRdvEvenementRecurrenceRepository
    {
    }
}

/*
 * Declares the Fauteuil repository, adding no members beyond GenericDataRepository<Fauteuil>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public class FauteuilRepository : GenericDataRepository<Fauteuil>, IFauteuilRepository
    {
    }
}

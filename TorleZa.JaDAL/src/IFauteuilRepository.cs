/*
 * Typed repository for Fauteuil, declaring no members beyond IGenericDataRepository<Fauteuil>.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IFauteuilRepository : IGenericDataRepository<Fauteuil>
    {
    }
}

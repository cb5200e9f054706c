/*
 * Change-state contract. In JaEntityState, Nochanges and Updated alias Unchanged and Modified.
 */
namespace TorleZa.JaModel
{
    public interface IJaEntity
    {
        JaEntityState EntityState { get; set; }
    }
    public enum JaEntityState
    {
        Unchanged,
        Added,
        Modified,
        Deleted,
        Nochanges = Unchanged,
        Updated = Modified
    }
}

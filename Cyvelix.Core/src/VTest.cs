/*
 * Lists validation check kinds: null, positivity, emptiness, array uniqueness and null entries,
 * failed conditions and size bounds.
 */
using Cyvelix.Core.Application;

namespace Cyvelix.Core
{
    /// <summary>
    /// Types disponibles de Verification / Validation 
    /// </summary>
    public enum VTest
    {
        NOTNULL,
        INT_POSITIV,
        INT_SPOSITIV,
        NOTEMPTY,
        ARRAY_NOT_EMPTY,
        ARRAY_NOT_UNIQUE,
        ARRAY_CONTAINS_NULLS,
        CONDITION_FAILED,
        MAXSIZE,
        MINSIZE,
    };
}

/*
 * Declares two generic delegates: a bool predicate and an int-returning single-argument function.
 */
namespace Cyvelix.Core
{
    //Methodes generic
    public delegate bool ConditionOperation<in T>(T argument);

    public delegate int UnicityComparison<in T>(T argument);
    
}

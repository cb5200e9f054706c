// ReSharper disable CheckNamespace
namespace Cyvelix.Core.OnlineService
// ReSharper restore CheckNamespace
{
    /// <summary>
    ///  The filter to apply
    /// </summary>
    public enum EDateFilter
    {
        /// <summary>
        /// Avant
        /// </summary>
        BEFORE,
        /// <summary>
        /// Apres
        /// </summary>
        AFTER,
        /// <summary>
        /// Date : /BETWEEN dateFrom [AND dateTo]
        /// </summary>
        IN_BETWEEN,
        /// <summary>
        /// Today
        /// </summary>
        TODAY
    }
}

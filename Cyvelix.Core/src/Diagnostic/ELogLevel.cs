namespace Cyvelix.Core.Diagnostic
{
    /// <summary>
    /// The numeric order is significant. A higher value means a more severe level, and a threshold
    /// keeps its own level and everything above it.
    /// </summary>
    public enum ELogLevel
    {
        /// <summary>
        /// Tous les messages sont journalisés
        /// </summary>
        INFO = 0,
        /// <summary>
        /// Seuils d'avertissement et suivants
        /// </summary>
        WARNING = 1,
        /// <summary>
        /// Seuils d'erreur et suivants
        /// </summary>
        ERROR = 2,
        /// <summary>
        /// Seul le seuil fatal est pris en compte
        /// </summary>
        FATAL = 3
    }
}

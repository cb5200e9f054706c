using System.Collections.Generic;

namespace Online.Framework
{
    public interface IOnlineService
    {
        string Alias { get; }
        System.Type InterfaceType { get; }
        System.Type ConcreteType { get; }
    }

    /// <summary>
    /// Lifecycle contract for a hosted server. Each hook returns TRUE on success.
    /// </summary>
    public interface IOnlineServer
    {
        string  ServerName { get; }

        /// <summary>
        /// Each service exposes an alias, its contract interface and its implementation type.
        /// </summary>
        IEnumerable<IOnlineService> GetServices();

        bool CheckIntegrity( ); //Vérifie l'intégrité des arguments du programme
        bool InitAfterStart(); //Lance les processus initiaux après lancement (ex chargement)
        bool OnPause(); //Met en pause le programme après un stop
        bool OnResume(); //Reprend les tâches après une pause
        bool OnStop(); //Stoppe le programme
    }
}

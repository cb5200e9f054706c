using System;
using Cyvelix.Core.Diagnostic;
namespace Cyvelix.Core.OnlineService
{
    /// <summary>
    /// Lifecycle in documented order: Initialize, CheckIntegrity after the DLL loads, then
    /// InitAfterStart once loading is complete. OnPause and OnResume may follow, and OnStop comes
    /// before removal. Each boolean result reports whether that step succeeded. Initialize accepts
    /// a null logger, so implementations must tolerate logging without a logger.
    /// </summary>
    public interface IOnlineServer
    {
        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="logger"></param>
        void Initialize(ILogManager logger = null);

        /// <summary>
        /// OnlineServer name
        /// </summary>
        string ServerName { get; }

        /// <summary>
        /// Returns all services available
        /// </summary>
        /// <returns></returns>
        System.Collections.Generic.IEnumerable<Cyvelix.Core.OnlineService.IOnlineService> GetServices();

        /// <summary>
        /// Called after loading the DLL to check the state on the OnlineServer.
        /// </summary>
        /// <returns></returns>
        bool CheckIntegrity();

        /// <summary>
        /// Called after the complete loading of the OnlineServer to make operations
        /// </summary>
        /// <returns></returns>
        bool InitAfterStart();

        /// <summary>
        /// action before pausing the OnlineServer.
        /// </summary>
        /// <returns></returns>
        bool OnPause();

        /// <summary>
        /// action before resuming the Online Server.
        /// </summary>
        /// <returns></returns>
        bool OnResume();

        /// <summary>
        /// Action before removing the Online Server (before stopping).
        /// </summary>
        /// <returns></returns>
        bool OnStop();
    }
}

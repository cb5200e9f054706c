using System;

namespace Cyvelix.Core.OnlineService
{
    /// <summary>
    /// Interface for a service to create for Online Server.
    /// </summary>
    public interface IOnlineService
    {
        /// <summary>
        /// Unique name 
        /// </summary>
        String Alias { get; }

        /// <summary>
        /// Interface Type. 
        /// </summary>
        Type InterfaceType { get; }

        /// <summary>
        /// Concrete Type. 
        /// </summary>
        Type ConcreteType { get; }
    }
}

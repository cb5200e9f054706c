using System.Collections.Generic;

namespace Cyvelix.Core.Net
{
    /// <summary>
    /// Nouveau service détecté
    /// </summary>
    /// <param name="address"></param>
    public delegate void NewServiceFound(ServiceDescription address);

    /// <summary>
    /// Une recherche vient de se terminer
    /// </summary>
    /// <param name="allAddressesFound"></param>
    public delegate void SearchCompleted(IEnumerable<ServiceDescription> allAddressesFound);
}

/*
 * Finds WCF sync services on the network through UDP discovery and raises ServiceEvent once for
 * each contract an endpoint reports. StartFinder sends four asynchronous find requests, one per
 * sync contract, and starts a 60-second timer that repeats them. Replies arrive on
 * FindProgressChanged, where each contract name is mapped to a contract type and packed with the
 * endpoint address into a WCFServiceInfo. Hosts named localhost are dropped, and in local mode
 * only hosts matching one of this machine's names are reported. StopFinder only stops the timer.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Timers;
using CYVORIA.Contract;
using Cyvelix.Core.Helpers;

namespace CYVORIAClient.Model
{
  /// <summary>
  /// Carries one discovered service to ServiceEvent subscribers. Its constructor is internal and
  /// rejects null.
  /// </summary>
  public class FindServiceEventArgs : EventArgs
  {
    private WCFServiceInfo _servInf;

    internal FindServiceEventArgs(WCFServiceInfo servInf)
    {
      if (servInf == null)
      {
        throw new ArgumentNullException("servInfo");
      }
      _servInf = servInf;
    }

    public WCFServiceInfo Info
    {
      get { return _servInf; }
    }
  }

  public class ServicesFinder : IServicesFinder
  {
    /// <summary>
    /// Set by StartFinder; when true, replies are kept only if their host is one of this machine's
    /// names.
    /// </summary>
    private bool                  _bLocalSearch;
    /// <summary>
    /// A single discovery client over a UDP discovery endpoint serves every find request and raises
    /// every reply.
    /// </summary>
    private DiscoveryClient       _discovery;
    /// <summary>
    /// Interval is 60 × 1000 ms, which is one minute between rescans.
    /// </summary>
    private System.Timers.Timer   _askTimer = new System.Timers.Timer(60 * 1000);

    #region events
    public event EventHandler<FindServiceEventArgs> ServiceEvent;
    #endregion

    #region ctor/dtor
    public ServicesFinder()
    {
      _discovery = new DiscoveryClient(new UdpDiscoveryEndpoint());
      _discovery.FindProgressChanged += _discovery_FindProgressChanged;

      _askTimer.Elapsed += _askTimer_Elapsed;
    }

    /// <summary>
    /// Timer ticks run on pool threads and can overlap, so TryEnter makes a second tick skip
    /// instead of wait. The timer is stopped during the rescan and restarted in finally, so it
    /// keeps running even if FindServices throws.
    /// </summary>
    void _askTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      if (Monitor.TryEnter(_askTimer))
      {
        try
        {
          _askTimer.Stop();
          FindServices();   // re-scan network
        }
        finally
        {
          _askTimer.Start();
          Monitor.Exit(_askTimer);
        }
      }
    }

    ~ServicesFinder()
    {
      _askTimer.Elapsed -= _askTimer_Elapsed;
      _askTimer.Stop();
    }
    #endregion

    /// <summary>
    /// Call back event function. Called when service broadcast its presence on the network. Has to check for constraint if needed.
    /// </summary>
    private void _discovery_FindProgressChanged(object sender, FindProgressChangedEventArgs e)
    {
      // One endpoint may list several contracts, and each one is reported as a separate event.
      foreach (var contractTypeName in e.EndpointDiscoveryMetadata.ContractTypeNames)
      {
        // guess which interface type it is and instanciate it with its address
        Type contractType = null;
        // Only the unqualified name is matched. Any name other than the four sync contracts falls
        // back to IBaseSyncDataService.
        switch (contractTypeName.Name)
        {
          case "IPatientSync":
            contractType = typeof(IPatientSync);
            break;
          case "IAppointementSync":
            contractType = typeof(IAppointementSync);
            break;
          case "ICabConfigSync":
            contractType = typeof(ICabConfigSync);
            break;
          case "ISMSSync":
            contractType = typeof(ISMSSync);
            break;
          default:
            contractType = typeof(IBaseSyncDataService);
            break;
        }
        WCFServiceInfo servInf = new WCFServiceInfo {
                                              Address = e.EndpointDiscoveryMetadata.Address,
                                              ContractObjectType = contractType,
                                              Name = contractTypeName.Name };
        // Uppercasing makes host checks case-insensitive, so "localhost" and "LocalHost" both
        // become "LOCALHOST".
        string svcHost = servInf.Address.Uri.Host.ToUpper();
        if(svcHost != "LOCALHOST")  // don't handle localhost
        {
          // If belong to my machine :
          if (!_bLocalSearch || // from lab
              ApplicationHelper.LocalhostNames().FirstOrDefault(name => name.ToUpper() == svcHost) != null) // from usb key
          {
            // call my delagate
            ServiceEvent(this, new FindServiceEventArgs(servInf));
          }
        }
      }
    }

    /// <summary>
    /// Four separate asynchronous requests, one per contract; each reply comes back through
    /// _discovery_FindProgressChanged.
    /// </summary>
    public void FindServices()
    {
      var criteria = new FindCriteria(typeof(IPatientSync));
      _discovery.FindAsync(criteria);

      criteria = new FindCriteria(typeof(IAppointementSync));
      _discovery.FindAsync(criteria);

      criteria = new FindCriteria(typeof(ICabConfigSync));
      _discovery.FindAsync(criteria);

      criteria = new FindCriteria(typeof(ISMSSync));
      _discovery.FindAsync(criteria);
    }

    /// <summary>
    /// The mode is stored before the first scan so early replies are filtered correctly. Scanning
    /// at once avoids waiting a full minute for the first tick.
    /// </summary>
    public void StartFinder(bool bLocal= false)
    {
      _bLocalSearch = bLocal;
      FindServices();
      _askTimer.Start();
    }

    public void StopFinder()
    {
      _askTimer.Stop();
    }
  }
}

/*
 * Contract for starting and stopping discovery and reporting each found service.
 */
using System;

namespace CYVORIAClient.Model
{
  public interface IServicesFinder
  {
    void StartFinder(bool bLocal = false);
    void StopFinder();

    event EventHandler<FindServiceEventArgs> ServiceEvent;
  }
}

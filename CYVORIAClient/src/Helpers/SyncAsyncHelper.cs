using System;
using System.Threading.Tasks;

namespace CYVORIAClient.Helpers
{
  /// <summary>
  /// Waits for an asynchronous call from synchronous code (a constructor).
  /// </summary>
  public static class SyncAsyncHelper
  {
    /// <summary>
    /// Runs the task on the pool, so that no UI synchronization context is awaited, and returns its result.
    /// </summary>
    public static T RunSync<T>(Func<Task<T>> func)
    {
      return Task.Run(func).GetAwaiter().GetResult();
    }
  }
}

/*
 * An ObservableCollection whose change notices may be raised from any thread. A subscriber whose
 * delegate target is a DispatcherObject on another thread gets a Reset posted to its dispatcher at
 * DataBind priority. Every other subscriber is called at once with the original change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace CYVORIAClient.Helpers
{
  public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
  {
    #region event

    public override event NotifyCollectionChangedEventHandler CollectionChanged;

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (CollectionChanged != null)
      {
        foreach (NotifyCollectionChangedEventHandler handler in CollectionChanged.GetInvocationList())
        {
          if (handler.Target is DispatcherObject dispatcherObject)
          {
            var dispatcher = dispatcherObject.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
              // The posted call runs later, so it sends Reset, which makes the listener reread the
              // whole collection instead of applying indexes that may have shifted.
              dispatcher.BeginInvoke(
                (Action)(() => handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))), DispatcherPriority.DataBind);
              continue;
            }
          }
          handler(this, e);
        }
      }
    }
    #endregion
  }
}

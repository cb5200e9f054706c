/*
 * An ObservableCollection that delivers CollectionChanged on each subscriber's own dispatcher when
 * the change is made from another thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace Cyvelix.Presentation.Helpers
{
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Handlers are kept in this overriding event, so OnCollectionChanged can walk them one by
        /// one.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler collectionChanged = CollectionChanged;
            if (collectionChanged == null)
                return;

            // Each handler is handled separately. If its target belongs to a dispatcher on another
            // thread, it gets a queued Reset at DataBind priority instead of e, so it re-reads the
            // whole collection rather than indexes that may be stale by then. All other handlers
            // are called directly with e.
            foreach (NotifyCollectionChangedEventHandler handler in collectionChanged.GetInvocationList())
            {
                DispatcherObject dispatcherObject = handler.Target as DispatcherObject;
                if (dispatcherObject != null)
                {
                    Dispatcher dispatcher = dispatcherObject.Dispatcher;
                    if (dispatcher != null && !dispatcher.CheckAccess())
                    {
                        dispatcher.BeginInvoke(
                            (Action)(() => handler(this,
                                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))),
                            DispatcherPriority.DataBind);
                        continue;
                    }
                }
                handler(this, e);
            }
        }
    }
}

/*
 * Checks that when ThreadSafeObservableCollection is changed on the thread where its listeners
 * live, every CollectionChanged handler gets the change synchronously. Both a plain lambda and a
 * DispatcherObject listener must see the Add of 5 before Add returns.
 */
using System.Collections.Specialized;
using System.Windows.Threading;
using Cyvelix.Presentation.Helpers;
using Xunit;

namespace Wpf.Tests
{
    public class ThreadSafeObservableCollectionTests
    {
        /// <summary>
        /// As a DispatcherObject, this listener is bound to the dispatcher of the thread that
        /// created it, unlike the plain lambda.
        /// </summary>
        class Listener : DispatcherObject
        {
            public NotifyCollectionChangedEventArgs Args;

            public void OnChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                Args = e;
            }
        }

        [Fact]
        public void SameThreadListeners_GetTheOriginalChangeAtOnce()
        {
            var list = new ThreadSafeObservableCollection<int>();
            NotifyCollectionChangedEventArgs plain = null;
            var local = new Listener();
            list.CollectionChanged += (s, e) => plain = e;
            list.CollectionChanged += local.OnChanged;
            list.Add(5);
            Assert.Equal(NotifyCollectionChangedAction.Add, plain.Action);
            // Both handlers must receive the very same event args instance.
            Assert.Same(plain, local.Args);
            Assert.Equal(5, local.Args.NewItems[0]);
        }
    }
}

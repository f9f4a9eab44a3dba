using System;
using System.Collections;
using System.Collections.Generic;

namespace Common.CoreStandard.Factory
{
    /// <summary>
    /// Caches the view models by key; by default a new one is made with the view model's constructor taking the key.
    /// </summary>
    public class ViewModelFactoryBase<TKey, TViewModel> : IViewModelFactory<TKey, TViewModel>, IEnumerable<TViewModel>
    {
        protected Dictionary<TKey, TViewModel> Cache { get; } = new Dictionary<TKey, TViewModel>();

        public virtual TViewModel GetViewModel(TKey key)
        {
            return GetViewModel(key, () => (TViewModel)Activator.CreateInstance(typeof(TViewModel), key));
        }

        /// <summary>
        /// The cached view model of the key; create runs only when there is none yet.
        /// </summary>
        public TViewModel GetViewModel(TKey key, Func<TViewModel> create)
        {
            lock (Cache)
            {
                if (!Cache.TryGetValue(key, out var viewModel))
                {
                    Cache[key] = viewModel = create();
                }

                return viewModel;
            }
        }

        public void Reset()
        {
            lock (Cache)
            {
                Cache.Clear();
            }
        }

        public IEnumerator<TViewModel> GetEnumerator()
        {
            return Cache.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

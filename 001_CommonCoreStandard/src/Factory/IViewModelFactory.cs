namespace Common.CoreStandard.Factory
{
    /// <summary>
    /// Hands out one view model per key.
    /// </summary>
    public interface IViewModelFactory<TKey, TViewModel>
    {
        TViewModel GetViewModel(TKey key);

        /// <summary>
        /// Forgets every view model handed out so far.
        /// </summary>
        void Reset();
    }
}

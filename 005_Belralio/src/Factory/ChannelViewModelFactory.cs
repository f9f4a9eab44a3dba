using Common.CoreStandard.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    /// <summary>
    /// Lower-cases the key and Code on every fetch, so channel codes compare case-insensitively.
    /// </summary>
    class ChannelViewModelFactory : ViewModelFactoryBase<string, ChannelViewModel>, IChannelViewModelFactory
    {
        public override ChannelViewModel GetViewModel(string key)
        {
            var viewModel = base.GetViewModel(key?.ToLower());
            if (viewModel != null)
            {
                // Mutates the cached instance itself; a null Code stays null.
                viewModel.Code = viewModel.Code?.ToLower();
            }
            return viewModel;
        }
    }
}

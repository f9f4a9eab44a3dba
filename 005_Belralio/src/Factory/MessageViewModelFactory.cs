/*
 * Caches message view models under string keys, adding nothing to the base factory.
 */
using Common.CoreStandard.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    class MessageViewModelFactory : ViewModelFactoryBase<string, MessageViewModel>, IMessageViewModelFactory
    {
    }
}

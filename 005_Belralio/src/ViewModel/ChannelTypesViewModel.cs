/*
 * Feed of channel types for the Channels page. LoadPrevious fetches every type in one request,
 * sorts them ascending by Sort and drops those whose Sort is 0; LoadNext always yields nothing.
 * The first and last keys are always 0, and only GetKeyValue reflects a type's Sort.
 */
using Common.CoreStandard.Repository;
using Belralio.Repository;
using Belralio.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.ViewModel;

namespace Belralio.ViewModel
{
    public class ChannelTypesViewModel : FeedViewModelBase<int, ChannelTypeViewModel>
    {
        public ChannelTypesViewModel()
        {
            Title = BelralioResources.Channels;
        }

        protected override Task<IEnumerable<ChannelTypeViewModel>> LoadNext(int value)
        {
            return Task.FromResult<IEnumerable<ChannelTypeViewModel>>(new List<ChannelTypeViewModel>());
        }

        protected override async Task<IEnumerable<ChannelTypeViewModel>> LoadPrevious(int value)
        {
            var channelTypes = new List<ChannelTypeViewModel>();

            var types = await ChannelsRepository.GetTypes();
            // A null response becomes an empty list rather than null.
            if (types == null)
            {
                return channelTypes;
            }

            var sortedTypes = types.OrderBy(type => type.Sort);

            foreach (var type in sortedTypes)
            {
                // Same Sort 0 exclusion as ChannelListViewModel.LoadChannelTypes.
                if (type.Sort != 0)
                {
                    channelTypes.Add(new ChannelTypeViewModel(type));
                }
            }

            return channelTypes;

        }

        protected override int GetFirstKeyValue()
        {
            return 0;
        }

        protected override int GetLastKeyValue()
        {
            return 0;
        }

        protected override int GetKeyValue(ChannelTypeViewModel element)
        {
            return element.Sort;
        }
    }
}

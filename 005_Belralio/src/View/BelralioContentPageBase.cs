using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Belralio.Repository;

namespace Belralio.View
{
    public class BelralioContentPageBase<TViewModel> : BaseContentPage<TViewModel> where TViewModel : BaseViewModel, new()
    {
        public BelralioContentPageBase()
        {
        }

        public BelralioContentPageBase(TViewModel viewModel) : base(viewModel)
        {
        }

        protected override void TrackPage()
        {
            // The base tracking runs first and regardless of the setting, so turning off
            // TrackPages only stops the Belralio page record.
            base.TrackPage();

            if (!Settings.TrackPages)
                return;

            try // fail silently because this processing is non critical and we don't want to show the user an error caused by metrics logging. 
            {
                // Accurately track featuers and follow the flow from feature to feature which is often difficult or impossible with basic app metrics that don't gather session info. 
                // Reporting metrics on features provides business insights sometimes not seen with low-level metrics that often don't follow features. 
                if (ApplicationBase.IsNetworkReachable)
                    PropertiesRepository.TrackPage(Settings.CurrentChannelCode, GetType().Name, GetTrackMetadata());
            }
            catch
            {
            }
        }
    }
}

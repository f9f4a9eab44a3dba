/*
 * Fetches feedback appeal categories, gives their names to the UI, and sends a message tagged with
 * the chosen category and the device's platform, version and model. LoadAppeals must finish before
 * Send, because Send looks up the categories that LoadAppeals cached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.ViewModel;
using Belralio.Model;
using Belralio.Repository;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace Belralio.ViewModel
{
    public class FeedbackViewModel : BaseViewModel
	{
        private IEnumerable<Appeal> _appealCategories;

        public async Task<IEnumerable<string>> LoadAppeals()
        {
            _appealCategories = await FeedbackRepository.RetreiveAppeals();

            return _appealCategories.Select(appeal => appeal.Name);
        }

        /// <summary>
        /// selectedIndex is a position in the name list returned by LoadAppeals, so index 2 picks
        /// the Id of the third cached category.
        /// </summary>
        public async void Send(int selectedIndex, string messageText)
        {
            await FeedbackRepository.Send(_appealCategories.ElementAt(selectedIndex).Id, messageText, DeviceInfo.Platform.ToString(), DeviceInfo.VersionString, DeviceInfo.Model);
        }
    }
}

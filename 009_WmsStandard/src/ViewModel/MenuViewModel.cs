/*
 * Supplies the bindable values for the menu page: font sizes chosen for tablet or phone, the
 * user's icon URL, a background color picked by application id, the user name from settings, and
 * whether the Belralio icons show.
 */
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Helpers;
using Belralio;
using Xamarin.Forms;

namespace WmsStandard.ViewModel
{
    using Common.CoreStandard;
    using Common.CoreStandard.Helpers;

    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// On tablets both the header and item fonts use the Micro size, while phones use Large for
        /// the header and Medium for items.
        /// </summary>
        public double HeaderFont => !ApplicationBase.Current.IsTablet ?
            Device.GetNamedSize(NamedSize.Large, typeof(Label)) : Device.GetNamedSize(NamedSize.Micro, typeof(Label));

        public double ItemFont => !ApplicationBase.Current.IsTablet ?
            Device.GetNamedSize(NamedSize.Medium, typeof(Label)) :
            Device.GetNamedSize(NamedSize.Micro, typeof(Label));

        public string IconUrl
        {
            get => _iconUrl;
            set => SetPropertyChanged(ref _iconUrl, value);
        }
        private string _iconUrl;

        public string Icon
        {
            get => _icon;
            // Setting Icon also refreshes IconUrl. A null or empty icon falls back to
            // "user_photo.png"; otherwise the URL comes from GetFileUrl.
            set
            {
                SetPropertyChanged(ref _icon, value);
                IconUrl = string.IsNullOrEmpty(_icon) ? "user_photo.png" : _icon.GetFileUrl();
            }
        }
        private string _icon;

        /// <summary>
        /// Цвет фона Menu Page
        /// </summary>
        public string BackgroundColorMenuPage
        {
            get
            {
                // Each known AppId gets a fixed hex color, and any other id, including null, falls
                // through to the default.
                switch (ApplicationBase.Current.AppId)
                {
                    case "MOBILITY":
                        return "#353943";
                    case "MP":
                        return "#262930";
                    default:
                        return "#261839";
                }
            }
        }

        public string UserName => Settings.UserName;
        /// <summary>
        /// The Belralio icons show only when Belralio properties exist and at least one channel is
        /// available.
        /// </summary>
        public bool IsVisibleBelralioIcons => Belralio.Settings.Properties != null && Belralio.Settings.Properties.AvailableChannels.Count > 0;
    }
}

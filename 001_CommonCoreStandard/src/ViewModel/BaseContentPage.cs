/*
 * Generic page that creates or takes a view model and binds it as its BindingContext. On each
 * appearing it re-subscribes to "IncomingPayloadReceived", dropping any earlier subscription so
 * handlers don't stack. It also colours a NavigationPage parent, runs OnLoaded the first time
 * only, tracks the page and shows tips not yet shown for its key. Disappearing unsubscribes. Size
 * changes become OnOrientationChanged calls, and the toolbar helpers add cancel and done buttons
 * that close the page whether it was pushed or shown modally.
 */
using System;
using System.Collections.Generic;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Tools;
using Common.CoreStandard.WebService;
using Xamarin.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// Page bound to its view model. OnLoaded runs on the first appearing; while shown, the page receives the incoming
    /// notification payloads; its tips are shown once per TipsKey.
    /// </summary>
    public class BaseContentPage<TViewModel> : MainBaseContentPage, ISubscriber where TViewModel : BaseViewModel, new()
    {
        /// <summary>
        /// Must match the name the application sends payloads under.
        /// </summary>
        private const string IncomingPayloadReceived = "IncomingPayloadReceived";

        /// <summary>
        /// Relies on the new() constraint to build a fresh view model.
        /// </summary>
        public BaseContentPage() : this(new TViewModel())
        {
        }

        public BaseContentPage(TViewModel viewModel)
        {
            ViewModel = viewModel;
            // One instance serves as ViewModel and as binding context, so code and XAML bindings
            // see the same object.
            BindingContext = viewModel;
        }

        public TViewModel ViewModel { get; }

        public bool HasInitialized { get; private set; }

        /// <summary>
        /// Starts at the enum's default value until the first real size arrives.
        /// </summary>
        public DeviceOrientation Orientation { get; private set; }

        /// <summary>
        /// Colour of the navigation bar while the page is shown in a navigation page; Color.Default keeps the bar's own.
        /// </summary>
        public Color BarBackgroundColor { get; set; } = Color.Default;

        public virtual bool BuiltInSearchBar => false;

        public virtual bool HidesSearchBarWhenScrolling => false;

        public event EventHandler<string> SearchBarButtonPressed;

        public event EventHandler<string> SearchBarTextChanged;

        /// <summary>
        /// Defaults to the concrete type's name, so each page type shows its tips once.
        /// </summary>
        protected virtual string TipsKey => GetType().Name;

        protected virtual List<TipInfo> Tips => null;

        public NavigationPage WithinNavigationPage(bool colored = true) => NavigationExtensions.WithinNavigationPage(this, colored);

        public void AddCancelButton(string text = null, string icon = null, EventHandler clicked = null)
        {
            // The caller's handler runs first, then the page closes.
            addToolbarItem(text ?? AppResources.Cancel, icon, (sender, e) =>
            {
                clicked?.Invoke(sender, e);
                close();
            });
        }

        /// <summary>
        /// Without a handler the button opens mainPage as the application's main page, or closes this page.
        /// </summary>
        public void AddDoneButton(string text, Page mainPage = null, EventHandler clicked = null)
        {
            // A given handler replaces the default entirely, so it must close or navigate itself
            // if needed.
            addToolbarItem(text ?? AppResources.Ok, null, clicked ?? ((sender, e) =>
            {
                if (mainPage != null)
                {
                    Application.Current.MainPage = mainPage;
                }
                else
                {
                    close();
                }
            }));
        }

        public virtual void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, IncomingPayloadReceived);
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnIncomingPayload(NotificationPayload payload)
        {
        }

        protected virtual void OnOrientationChanged(DeviceOrientation orientation)
        {
        }

        protected virtual void TrackPage()
        {
            FirebaseTracker.SendEvent("Page", GetType().Name, "Open");
        }

        protected virtual Dictionary<string, string> GetTrackMetadata()
        {
            return null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Unsubscribing first keeps a single subscription if OnAppearing runs twice without a
            // disappearing between.
            MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, IncomingPayloadReceived);
            MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(this, IncomingPayloadReceived, (sender, payload) => OnIncomingPayload(payload));

            // Only a direct NavigationPage parent is coloured, and the colour is not reset on
            // disappearing.
            if (BarBackgroundColor != Color.Default && Parent is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = BarBackgroundColor;
            }

            if (!HasInitialized)
            {
                // Set before OnLoaded runs, so later appearings skip it.
                HasInitialized = true;
                OnLoaded();
            }

            TrackPage();
            showTips();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, IncomingPayloadReceived);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Equal width and height count as portrait.
            var orientation = width > height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            // Zero or negative sizes, reported before layout, are ignored, as are resizes that
            // keep the orientation. Example: 400×800 and then 800×400 raise one Landscape change;
            // a later 820×380 raises none.
            if (width <= 0 || height <= 0 || orientation == Orientation)
            {
                return;
            }

            Orientation = orientation;
            OnOrientationChanged(orientation);
        }

        /// <summary>
        /// Logs out after the user confirms and starts the registration flow again.
        /// </summary>
        protected async void LogoutUser()
        {
            if (!await DisplayAlert(AppResources.ApplicationExit, AppResources.ExitSure, AppResources.Exit, AppResources.Cancel))
            {
                return;
            }

            // The session ends before the properties flag is reset and registration restarts.
            LoginHelper.Logout();
            Settings.IsPropertiesLoaded = false;
            ApplicationBase.Current.StartRegistrationFlow();
        }

        private async void showTips()
        {
            var tips = Tips;
            var showedTips = Settings.ShowedTips;
            // Add returns false when TipsKey is already recorded, so tips show once per key; an
            // empty or null list records nothing.
            if (tips == null || tips.Count == 0 || !showedTips.Add(TipsKey))
            {
                return;
            }

            // Stored before the alerts, so leaving midway still counts the tips as shown.
            Settings.ShowedTips = showedTips;
            foreach (var tip in tips)
            {
                // Each alert is awaited, so the tips appear one after another.
                await DisplayAlert(tip.Title, tip.Description, AppResources.Ok);
            }
        }

        private void addToolbarItem(string text, string icon, EventHandler clicked)
        {
            var item = new ToolbarItem { Text = text, IconImageSource = icon };
            item.Clicked += clicked;
            ToolbarItems.Add(item);
        }

        /// <summary>
        /// Pops the page from its navigation stack, or closes the modal it is the root of.
        /// </summary>
        private async void close()
        {
            // Pops when there is a page beneath; with only the root left, the top modal is
            // dismissed; with neither, nothing happens.
            if (Navigation.NavigationStack.Count > 1)
            {
                await Navigation.PopAsync();
            }
            else if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
        }
    }
}

/*
 * Hosts the app's master-detail shell: a menu page as Master and a navigation stack as Detail.
 * Detail shows process pages, items pages, settings, and channel, hashtag, profile, chat and feed
 * pages. The constructor calls InitNavigationPage and then registers MessagingCenter handlers, so
 * other parts of the app open these pages by sending messages; UnsubscribeFromMessages removes
 * each of those registrations. Process pages from the menu go through NavigationPage, which either
 * only releases the navigation lock taken by the handler or makes the new page the root of Detail.
 * getDetailPage picks the starting detail page from the process type last saved in settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Belralio.Factory;
using Belralio.View;
using Belralio.ViewModel;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Resources;
using WmsStandard.Tools;
using WmsStandard.View.SettingsPages;
using WmsStandard.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Messages = WmsStandard.Tools.Messages;

namespace WmsStandard.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WmsNavigationPage : NavigationPageBase, ISubscriber
    {
        /// <summary>
        /// Read on every use: asks the registered factory for the profile view model of the current
        /// channel code and attaches the current channel before returning it, so a profile page
        /// gets the channel current at the moment it is opened.
        /// </summary>
        ProfileViewModel _profileViewModel
        {
            get
            {
                var profileViewModel = DependencyService.Get<IProfileViewModelFactory>().GetViewModel(Belralio.Settings.CurrentChannelCode);
                profileViewModel.SetUserModel(Belralio.Settings.CurrentChannel);
                return profileViewModel;
            }
        }

        /// <summary>
        /// Guards the one-time InitHelper.Init call in OnAppearing; it is cleared only after that
        /// call completes.
        /// </summary>
        private bool _firstAppearing = true;

        public WmsNavigationPage()
        {
            InitializeComponent();

            InitNavigationPage();

            #region MessagingCenter Subscribe

            // A process chosen from the menu. If a ProcessPage whose title matches (CompareEx) is
            // already on the Detail stack, nothing new is shown and NavigationPage only releases
            // the lock; otherwise a new ProcessPage becomes the detail root.
            MessagingCenter.Subscribe<ApplicationBase, ProcessesViewModel>(this, Messages.ProcessesOpen, (menu, selectedProcess) =>
            {
                // This lock is released inside NavigationPage on both of its paths, so the handler
                // must always reach that call.
                Detail.Navigation.LockNavigation();

                var isProcessPageExists = Detail.Navigation.NavigationStack.Any(p =>
                    p is ProcessPage pp && pp.ViewModel.TitleText.CompareEx(selectedProcess.TitleText));

                NavigationPage(isProcessPageExists ? null : new ProcessPage(selectedProcess), null, isProcessPageExists);
            });

            // A group of processes shown as tabs. Only the first dictionary entry is used: its
            // list supplies the tabs, and the ProcessGroupName of its first process is compared
            // with the titles of BaseProcessPage instances already on the stack.
            MessagingCenter.Subscribe<ApplicationBase,
                Dictionary<string, List<ProcessesViewModel>>>(
                this, Messages.ProcessesTabsOpen, (menu, processesViewModelCollection) =>
                {
                    var firstProcess = processesViewModelCollection.FirstOrDefault();

                    Detail.Navigation.LockNavigation();

                    var isProcessPageExists = Detail.Navigation.NavigationStack.Any(p =>
                        p is BaseProcessPage pp && pp.Title.CompareEx(firstProcess.Value.FirstOrDefault()?.ProcessProperties.ProcessGroupName));

                    NavigationPage(null, isProcessPageExists ? null : new BaseProcessPage(firstProcess.Value), isProcessPageExists);
                });

            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.OpenSettings,
                (menu) =>
                {
                    // Closes the menu so the pushed settings page is visible on top of the current
                    // detail stack.
                    IsPresented = false;

                    Detail.Navigation.SmartPush(new BaseSettingsPage());
                });

            // Top-level items are those whose ParentItemType is blank. With exactly one such item,
            // the chooser is skipped and its ItemsPage is pushed directly. With zero or several
            // such items, or null item properties (a null count is not 1), BaseItemsPage is pushed
            // instead.
            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.OpenProcess,
                (ProcessViewModel processViewModel) =>
                {
                    var processItemProperties = processViewModel.ProcessItemProperties;
                    var filteredItems = processItemProperties?.Where(itemProperties => string.IsNullOrWhiteSpace(itemProperties.Value.ParentItemType)).ToList();

                    if (filteredItems?.Count == 1)
                    {
                        var item = filteredItems.FirstOrDefault();
                        // The item key serves as both Id and Name of the position type.
                        var positionType = new ProcessPositionType()
                        {
                            Id = item.Key,
                            Name = item.Key
                        };

                        var newItemsViewModel =
                            new ProcessPositionsTypeViewModel(processViewModel, positionType, item.Value, null)
                            { CellarRuleList = item.Value.CellarRuleList };

                        Detail.Navigation.SmartPush(new ItemsPage(newItemsViewModel));
                    }
                    else
                    {
                        Detail.Navigation.SmartPush(new BaseItemsPage(processViewModel));
                    }
                });

            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.EditProcess,
                (ProcessViewModel processViewModel) =>
                {
                    // Read-only processes open in ReadOnly mode and all others in Edit mode; the
                    // mode is set before the edit page is built from the view model.
                    processViewModel.EditMode = (processViewModel.IsReadOnly ? Helpers.Settings.EditMode.ReadOnly : Helpers.Settings.EditMode.Edit);

                    Detail.Navigation.SmartPush(new ProcessEditPage(processViewModel));
                });

            // Factories rather than pages: each menu message creates a fresh page when it arrives,
            // and the profile page also re-reads _profileViewModel then.
            menuSubscribe(Messages.OpenBelralioProfilePage, () => new ProfilePage(_profileViewModel));
            menuSubscribe(Messages.OpenBelralioChatsPage, () => new ChatsPage());
            menuSubscribe(Messages.OpenBelralioFeedPage, () => new HubFeedPage());

            #endregion
        }

        /// <summary>
        /// When isProcessPageExists is false, exactly one of processPage and baseProcessPage is
        /// expected to be non-null, and a null baseProcessPage selects processPage. When the page
        /// already exists, the method only unlocks navigation.
        /// </summary>
        private void NavigationPage(ProcessPage processPage, BaseProcessPage baseProcessPage, bool isProcessPageExists)
        {
            if (isProcessPageExists)
            {
                Detail.Navigation.UnLockNavigation();
            }
            else
            {
                var isProcessPage = baseProcessPage is null;

                IsPresented = false;
                // On iOS the whole Detail is replaced by a new navigation page wrapping the
                // target, so the previous stack is dropped.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (isProcessPage)
                    {
                        Detail = processPage.WithinNavigationPage(true);
                        NavigateToPage(processPage);
                    }
                    else
                    {
                        Detail = baseProcessPage.WithinNavigationPage(true);
                        NavigateToPage(baseProcessPage);
                    }
                }
                else
                {
                    // Elsewhere the new page is inserted below the current root and the stack is
                    // popped to root, leaving it as the only page; for example, [A, B] becomes [P,
                    // A, B] and then [P].
                    var firstPage = Detail.Navigation.NavigationStack.FirstOrDefault();

                    if (isProcessPage)
                    {
                        Detail.Navigation.InsertPageBefore(processPage, firstPage);
                    }
                    else
                    {
                        Detail.Navigation.InsertPageBefore(baseProcessPage, firstPage);
                    }

                    Detail.Navigation.SmartPopToRoot();
                }

                // Matches the LockNavigation call made by the message handler before this method
                // was entered.
                Detail.Navigation.UnLockNavigation();
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance on iOS, not only the first.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await PositionIconHelper.ClearAll();
            }

            // Everything below runs only on the first appearance.
            if (!_firstAppearing)
            {
                return;
            }

            await InitHelper.Init();

            _firstAppearing = false;
        }

        public override void SetMasterPage()
        {
            // iOS gets WhiteMenuPage with a hamburger icon and default padding, while other
            // platforms get MenuPage. Both titles fall back to a single space when the Menu
            // resource is null.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Master = new WhiteMenuPage
                {
                    Title = WmsResources.Menu ?? " ",
                    IconImageSource = "humburger.png",
                    Padding = DefaultValues.DefaultThickness
                };
            }
            else
            {
                Master = new MenuPage {Title = WmsResources.Menu ?? " "};
            }
        }

        public override void SetDetailPage()
        {
            getDetailPage();
        }

        /// <summary>
        /// Does nothing when the top detail page is already a channel page for the same code.
        /// Otherwise it gets the channel view model from the factory and loads details only when
        /// Name is empty. The page is pushed only when no entry of AvailableChannels has the code.
        /// The lookup upper-cases channelCode but not the stored codes, so "abc" matches a stored
        /// "ABC" but not a stored "Abc".
        /// </summary>
        protected override async Task OpenChannel(string channelCode)
        {
            var currentPage = Detail.Navigation.NavigationStack.LastOrDefault();

            if (currentPage is BaseContentPage<ChannelViewModel> {ViewModel: { }} channelPage && channelPage.ViewModel.Code.CompareEx(channelCode))
            {
                return;
            }

            var channelViewModel = DependencyService.Get<IChannelViewModelFactory>().GetViewModel(channelCode);

            if (string.IsNullOrEmpty(channelViewModel.Name))
            {
                await channelViewModel.LoadDetails();
            }

            var channel = Belralio.Settings.Properties.AvailableChannels.Find(userChannel =>
                userChannel.Code == channelCode.ToUpper());

            if (channel == null)
            {
                // The push is queued on the main thread and not awaited, so OpenChannel can
                // complete before the page appears.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Detail.Navigation.PushAsync(new ChannelPage(channelViewModel));
                });
            }
        }

        /// <summary>
        /// The code is trimmed and prefixed with '#', so " sale " becomes "#sale", while a null
        /// code yields just "#". If the top page is a SearchHubPage already showing that search
        /// string, nothing happens; otherwise a new SearchHubPage starts that search before it is
        /// pushed.
        /// </summary>
        protected override async Task OpenHashtag(string hashtagCode)
        {
            if (!string.IsNullOrEmpty(hashtagCode))
            {
                hashtagCode = hashtagCode.Trim();
            }

            var currentPage = Detail.Navigation.NavigationStack.LastOrDefault();

            if (currentPage is SearchHubPage {ViewModel: {}} currentSearchHubPage && currentSearchHubPage.ViewModel.SearchString.CompareEx("#" + hashtagCode))
            {
                return;
            }

            var searchHubPage = new SearchHubPage();
            searchHubPage.Search("#" + hashtagCode);


            // The worker task only queues the push on the main thread, so the awaited task ends
            // once it is queued, not when the page is shown.
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () => { await Detail.Navigation.PushAsync(searchHubPage); });
            });
        }

        /// <summary>
        /// Chooses the initial Detail from the saved LastProcessType and LastProcessName; with no
        /// AvailableTypes, the list of matches stays empty.
        /// </summary>
        private void getDetailPage()
        {
            var types = new List<ProcessType>();
            if (App.AvailableTypes != null)
            {
                var lastProcessType = Helpers.Settings.LastProcessType;
                var lastProcessName = Helpers.Settings.LastProcessName;
                var availableTypes = App.AvailableTypes;
                int.TryParse(lastProcessType, out var lastSortOrder);
                // A non-zero integer is read as a sort order, and every type whose MenuGroup
                // matches the saved name and whose SortOrder equals it is taken. For example, "3"
                // with "Receiving" takes all types of group Receiving with SortOrder 3. A
                // non-numeric value or "0" falls to the Id path below.
                if (lastSortOrder != 0)
                {
                    foreach (var type in availableTypes)
                    {
                        if (type.MenuGroup.CompareEx(lastProcessName)
                            && lastSortOrder == type.ProcessProperties.SortOrder)
                        {
                            types.Add(type);
                        }
                    }
                }
                else
                {
                    // Takes the type matching both Id and Name, or else the first available type.
                    // With an empty availableTypes this adds a null entry, which the processType
                    // != null check below turns into the placeholder view model.
                    var lastType = availableTypes.Where(p => p.Id.CompareEx(lastProcessType) && p.Name.CompareEx(lastProcessName)).FirstOrDefault();
                    types.Add(lastType ?? availableTypes.FirstOrDefault());
                }
            }

            // Several matches become tabs of one BaseProcessPage, one ProcessesViewModel per type.
            // Multi-choice buttons follow the type's DefaultMultiChoiceEnableState, or are off
            // when AccessParams is null.
            if (types.Count > 1)
            {
                var processesViewModels = new List<ProcessesViewModel>();
                foreach (var type in types)
                {
                    var newViewModel = new ProcessesViewModel(type.Name, type.Id)
                    {   ProcessProperties = type.ProcessProperties,
                        ShowMultiChoiceButtons = type.ProcessProperties.AccessParams?.DefaultMultiChoiceEnableState ?? false,
                        ProcessItemProperties = type.ProcessItemProperties,
                        OpenType = type.OpenType,
                        CellarRuleList = type.CellarRuleList
                    };
                    processesViewModels.Add(newViewModel);
                }

                Detail = new BaseProcessPage(processesViewModels).WithinNavigationPage(false);
            }
            else
            {
                // One non-null match opens a single ProcessPage for it. No match, or a null match,
                // opens a ProcessPage on a placeholder built from the saved name and type, with
                // empty fields and item properties.
                ProcessesViewModel processesViewModel;
                if (types.Count == 1)
                {
                    var processType = types.FirstOrDefault();
                    if (processType != null)
                    {
                        processesViewModel = new ProcessesViewModel(processType.Name, processType.Id)
                        {
                            ProcessProperties = processType.ProcessProperties,
                            ShowMultiChoiceButtons = processType.ProcessProperties.AccessParams?.DefaultMultiChoiceEnableState ?? false,
                            ProcessItemProperties = processType.ProcessItemProperties,
                            OpenType = processType.OpenType,
                            CellarRuleList = processType.CellarRuleList
                        };
                    }
                    else
                    {
                        var lastProcessType = Helpers.Settings.LastProcessType;
                        var lastProcessName = Helpers.Settings.LastProcessName;

                        processesViewModel = new ProcessesViewModel(lastProcessName, lastProcessType)
                        {
                            ProcessProperties = new ProcessProperties()
                            {
                                Fields = new List<ContentField>()
                            },
                            ShowMultiChoiceButtons = false,
                            ProcessItemProperties = new Dictionary<string, ProcessItemProperties>()
                        };
                    }
                }
                else
                {
                    var lastProcessType = Helpers.Settings.LastProcessType;
                    var lastProcessName = Helpers.Settings.LastProcessName;

                    processesViewModel = new ProcessesViewModel(lastProcessName, lastProcessType)
                    {
                        ProcessProperties = new ProcessProperties()
                        {
                            Fields = new List<ContentField>()
                        },
                        ShowMultiChoiceButtons = false,
                        ProcessItemProperties = new Dictionary<string, ProcessItemProperties>()
                    };
                }

                Detail = new ProcessPage(processesViewModel).WithinNavigationPage(true);

                // On UWP every change of IsPresented flips IsDisableOpenProcess, so its value
                // alternates as the menu opens and closes.
                if (Device.RuntimePlatform == Device.UWP)
                {
                    IsPresentedChanged += (object sender, EventArgs args) =>
                    {
                        Helpers.Settings.IsDisableOpenProcess = !Helpers.Settings.IsDisableOpenProcess;
                    };
                }
            }
        }

        /// <summary>
        /// Registers the same factory for both menu page types, since the master is a MenuPage or a
        /// WhiteMenuPage depending on platform.
        /// </summary>
        private void menuSubscribe(string message, Func<Page> page)
        {
            MessagingCenter.Subscribe<MenuPage>(this, message, (menu) =>
            {
                NavigateToPage(page());
            });

            MessagingCenter.Subscribe<WhiteMenuPage>(this, message, (menu) =>
            {
                NavigateToPage(page());
            });
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the press was handled. iOS returns false, keeping
        /// default behaviour. On UWP, the Detail of the top page on this page's own stack is
        /// inspected: no Detail gives false, a single-page stack is kept by returning true, and a
        /// deeper stack is popped by one page. All other platforms return true without navigating.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return false;
            }

            if (Device.RuntimePlatform == Device.UWP)
            {
                var detailPage = (Navigation.NavigationStack.LastOrDefault() as NavigationPageBase)?.Detail;

                if (detailPage == null)
                {
                    return false;
                }

                var detailPagePageCount = detailPage.Navigation.NavigationStack.Count;

                if (detailPagePageCount == 1)
                {
                    return true;
                }

                detailPage.Navigation.SmartPop(true);
            }

            return true;
        }

        /// <summary>
        /// The finalizer also removes the MessagingCenter registrations.
        /// </summary>
        ~WmsNavigationPage()
        {
            UnsubscribeFromMessages();
        }

        /// <summary>
        /// Removes each registration made in the constructor, including both sender types that
        /// menuSubscribe registers for every menu message.
        /// </summary>
        public override void UnsubscribeFromMessages()
        {

            MessagingCenter.Unsubscribe<ApplicationBase, ProcessesViewModel>(this, Messages.ProcessesOpen);

            MessagingCenter.Unsubscribe<ApplicationBase, Dictionary<string, List<ProcessesViewModel>>>(this, Messages.ProcessesTabsOpen);

            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.OpenSettings);

            MessagingCenter.Unsubscribe<ProcessViewModel>(this, Messages.EditProcess);

            MessagingCenter.Unsubscribe<ProcessViewModel>(this, Messages.OpenProcess);


            MessagingCenter.Unsubscribe<MenuPage>(this, Messages.OpenBelralioProfilePage);
            MessagingCenter.Unsubscribe<MenuPage>(this, Messages.OpenBelralioChatsPage);
            MessagingCenter.Unsubscribe<MenuPage>(this, Messages.OpenBelralioFeedPage);

            MessagingCenter.Unsubscribe<WhiteMenuPage>(this, Messages.OpenBelralioProfilePage);
            MessagingCenter.Unsubscribe<WhiteMenuPage>(this, Messages.OpenBelralioChatsPage);
            MessagingCenter.Unsubscribe<WhiteMenuPage>(this, Messages.OpenBelralioFeedPage);
        }
    }
}

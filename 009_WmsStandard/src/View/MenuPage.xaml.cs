/*
 * Builds the page's side menu from process types fetched once per app run, and broadcasts a
 * MessagingCenter message when an entry is tapped. The constructor starts the async builder
 * without awaiting it, so the list's ItemsSource is only set once the request and grouping finish.
 * Process handlers reset DateTimeTap, and Menu_OnItemTapped drops taps within 500 ms of that time.
 * Collapsed group keys are stored in Settings.MinimizedMenu by the collapse and expand handlers,
 * and OnLoaded collapses those groups again after refreshing the user's contact photo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Repository;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Resources;
using WmsStandard.ViewModel;
using Extensions = Common.CoreStandard.Helpers.Extensions;
using Settings = WmsStandard.Helpers.Settings;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace WmsStandard.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : MenuPageXaml
    {
        /// <summary>
        /// One list row; a null TappedCommand makes the row do nothing when tapped, as for the
        /// version row.
        /// </summary>
        private class WmsMenuItem
        {
            public string Text { get; set; }
            public string IconUrl { get; set; }
            /// <summary>
            /// Holds the process Id; the account rows leave it null.
            /// </summary>
            public string Type { get; set; }
            public EventHandler TappedCommand { get; set; }
            public string GroupName { get; set; }
        }

        /// <summary>
        /// Set to construction time, so taps in the first 500 ms after the page is created are
        /// ignored as well.
        /// </summary>
        public DateTime DateTimeTap { get; set; } = DateTime.Now;

        /// <summary>
        /// Filled only by initializeMenuButtons and then handed to the list as its ItemsSource.
        /// </summary>
        private readonly List<WmsMenuItem> _menuItems = new List<WmsMenuItem>();

        public MenuPage()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns before any menu item exists.
            initializeMenuButtons();
        }

        protected void OpenSettings(object sender, EventArgs e)
        {
            // Sent with the application as sender, the same message the Settings row sends.
            MessagingCenter.Send(ApplicationBase.Current, Tools.Messages.OpenSettings);
        }

        protected void Exit(object sender, EventArgs e)
        {
            LogoutUser();
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();
            // A one-element list holding the current login, so only that user's contact is
            // updated.
            var listUpdate = new List<Contact> { new Contact(Common.CoreStandard.Helpers.Settings.UserLogin) };

            //для первоначальной загрузки - некоторая новизна данных
            var contacts = await ContactsRepository.UpdateContacts(listUpdate, true, false);

            // If the update returns null or an empty list, Icon becomes null.
            ViewModel.Icon = contacts?.FirstOrDefault()?.PhotoName;

            //если есть скрытые группы меню
            if (Settings.MinimizedMenu.Any())
            {
                //fix последнее время - WmsListView не получается развернуть карточки. Поэтому, на событие Loaded
                //сворачиваем выбранные карточки
                List<GroupResult> list = Menu.DataSource.Groups.Where(gr => Settings.MinimizedMenu.Contains(gr.Key.ToString()))
                    .ToList();
                foreach (var group in list)
                {
                    // Collapsing raises Menu_OnGroupCollapsed, which returns early because the key
                    // is already in MinimizedMenu, so nothing is saved again.
                    Menu.CollapseGroup(group);
                }
            }
        }

        private async void initializeMenuButtons()
        {
            // The result is cached in App.AvailableTypes, so later MenuPage instances skip the
            // request.
            if (App.AvailableTypes == null)
            {
                ProcessTypesRequestResult result = await WebRequestsService.GetProcessTypes();
                // Quotas are set from the fresh result before it is cached.
                WebRequestsService.SetProcessesQuota(result.Types);
                App.AvailableTypes = result.Types;
            }

			var orderedTypes = App.AvailableTypes ?? new List<ProcessType>();
            // Sort works in place, so it also reorders the cached App.AvailableTypes list.
            orderedTypes.Sort((a, b) => a.ProcessProperties.SortOrder.CompareTo(b.ProcessProperties.SortOrder));
            // A null MenuGroup and an empty one form separate groups, but both get the Processes
            // title below.
            var typesGroups = orderedTypes.GroupBy(type => type.MenuGroup).ToList();

            foreach (var typesGroup in typesGroups)
            {
                var menuGroupTitle = string.IsNullOrWhiteSpace(typesGroup.Key)
                    ? WmsResources.Processes
                    : typesGroup.Key;

                // Keyed by SortOrder: processes of a named menu group that share a SortOrder are
                // merged into one menu entry.
                var types = new Dictionary<int, List<ProcessType>>();
                // Declared outside the inner loop, so after it ends it holds the icon of the
                // group's last type, and every merged entry built below uses that one icon; with
                // types A (has an image) then B (no image), all merged entries show
                // sample_process.png.
                var iconUrl = string.Empty;

                foreach (var availableType in typesGroup.OrderBy(process => process.ProcessProperties.SortOrder))
                {
                    if (!string.IsNullOrWhiteSpace(availableType.MenuImage))
                    {
                        var iconName = availableType.MenuImage;
                        iconUrl = Extensions.GetContentFileUrl(iconName);
                    }
                    else
                    {
                        iconUrl = "sample_process.png";
                    }

                    // Types without a menu group each get their own entry and never reach the
                    // dictionary.
                    if (string.IsNullOrWhiteSpace(availableType.MenuGroup))
                    {
                        _menuItems.Add(new WmsMenuItem
                        {
                            Text = availableType.Name,
                            IconUrl = iconUrl,
                            Type = availableType.Id,
                            GroupName = menuGroupTitle,
                            TappedCommand = (sender, args) =>
                            {
                                // The last opened process is saved before the message is sent.
                                Settings.LastProcessName = availableType.Name;
                                Settings.LastProcessType = availableType.Id;

                                var viewModel = new ProcessesViewModel(availableType.Name, availableType.Id)
                                {
                                    ProcessProperties = availableType.ProcessProperties,
                                    ShowMultiChoiceButtons = availableType.ProcessProperties.AccessParams
                                        .DefaultMultiChoiceEnableState,
                                    ProcessItemProperties = availableType.ProcessItemProperties
                                    ,
                                    OpenType = availableType.OpenType,
                                    CellarRuleList = availableType.CellarRuleList
                                };
                                // The subscriber of ProcessesOpen receives the prepared view
                                // model.
                                MessagingCenter.Send(ApplicationBase.Current, Tools.Messages.ProcessesOpen, viewModel);

                                // Starts the 500 ms window in which Menu_OnItemTapped ignores
                                // further taps.
                                DateTimeTap = DateTime.Now;
                            }
                        });
                    }
                    else if (types.TryGetValue(availableType.ProcessProperties.SortOrder, out var processTypes))
                    {
                        processTypes.Add(availableType);
                        types[availableType.ProcessProperties.SortOrder] = processTypes;
                    }
                    else
                    {
                        // The first type seen with this SortOrder starts a new list.
                        types.Add(availableType.ProcessProperties.SortOrder, new List<ProcessType>{ availableType });
                    }
                }

                foreach (var processes in types)
                {
                    var availableType = processes.Value.FirstOrDefault();
                    if (availableType == null)
                        continue;
                    // Chooses between opening a single process and opening tabs; with SortOrder 5
                    // shared by X and Y, the entry is titled with X's ProcessGroupName and a tap
                    // sends ProcessesTabsOpen with two view models.
                    bool oneProcess = processes.Value.Count == 1;

                    var text = oneProcess
                        ? availableType.Name
                        : processes.Value.First().ProcessProperties.ProcessGroupName;

                    _menuItems.Add(new WmsMenuItem
                    {
                        Text = text,
                        IconUrl = iconUrl,
                        Type = availableType.Id,
                        GroupName = availableType.MenuGroup,
                        TappedCommand = (sender, args) =>
                        {
                            if (oneProcess)
                            {
                                Settings.LastProcessName = availableType.Name;
                                Settings.LastProcessType = availableType.Id;

                                var viewModel = new ProcessesViewModel(availableType.Name, availableType.Id)
                                {
                                    ProcessProperties = availableType.ProcessProperties,
                                    ShowMultiChoiceButtons = availableType.ProcessProperties.AccessParams
                                        .DefaultMultiChoiceEnableState,
                                    ProcessItemProperties = availableType.ProcessItemProperties,
                                    OpenType = availableType.OpenType,
                                    CellarRuleList = availableType.CellarRuleList
                                };
                                MessagingCenter.Send(ApplicationBase.Current, Tools.Messages.ProcessesOpen, viewModel);
                            }
                            else
                            {
                                // For merged entries the saved type is the SortOrder as text and
                                // the saved name is the menu group title, not the process group
                                // name.
                                Settings.LastProcessType = processes.Value.FirstOrDefault()?.ProcessProperties.SortOrder.ToString();
                                Settings.LastProcessName = menuGroupTitle;
                                var processesViewModels = new List<ProcessesViewModel>();

                                foreach (ProcessType process in processes.Value)
                                {
                                    var viewModel = new ProcessesViewModel(process.Name, process.Id)
                                    {
                                        ProcessProperties = process.ProcessProperties,
                                        ShowMultiChoiceButtons = process.ProcessProperties.AccessParams.DefaultMultiChoiceEnableState,
                                        ProcessItemProperties = process.ProcessItemProperties,
                                        OpenType = process.OpenType,
                                        CellarRuleList = process.CellarRuleList
                                    };

                                    processesViewModels.Add(viewModel);
                                }

                                // The dictionary has one entry, keyed by the menu group title,
                                // holding one view model per merged process.
                                MessagingCenter.Send(ApplicationBase.Current, Tools.Messages.ProcessesTabsOpen,
                                    new Dictionary<string, List<ProcessesViewModel>>(){{menuGroupTitle, processesViewModels}});
                            }

                            // Reset for both the single and the tabbed case.
                            DateTimeTap = DateTime.Now;

                        }
                    });
                }
            }

            // The account rows come after all process groups and do not reset DateTimeTap.
            _menuItems.Add(new WmsMenuItem
            {
                Text = WmsResources.Settings,
                IconUrl = "ic_settings.png",
                GroupName = WmsResources.Account,
                TappedCommand = (sender, args) =>
                {
                    MessagingCenter.Send(ApplicationBase.Current, Tools.Messages.OpenSettings);
                }
            });



            _menuItems.Add(new WmsMenuItem
            {
                Text = WmsResources.AccountExit,
                IconUrl = "ic_exit.png",
                GroupName = WmsResources.Account,
                TappedCommand = (sender, args) =>
                {
                    LogoutUser();
                }
            });

            VersionProvider versionProvider = new VersionProvider();
            // Has no icon and no tap command, so it only shows the version text.
            _menuItems.Add(new WmsMenuItem()
            {
                Text = WmsResources.Version + ": " + versionProvider.VersionName + "." + versionProvider.AssemblyCode,
                GroupName = WmsResources.Account,
                TappedCommand = null
            });

            // Assigned only after every item is added, since the List gives the view no change
            // notifications.
            Menu.ItemsSource = _menuItems;
        }

        private void openFeedPage(object sender, EventArgs e)
        {
            openPage(Tools.Messages.OpenBelralioFeedPage);
        }

        private void openChatPage(object sender, EventArgs args)
        {
            openPage(Tools.Messages.OpenBelralioChatsPage);
        }

        private void openProfileMenuPage(object sender, EventArgs args)
        {
            openPage(Tools.Messages.OpenBelralioProfilePage);
        }

        private void openPage(string message)
        {
            // Sent with this page as sender, unlike the other messages here, so subscribers must
            // subscribe with MenuPage as the sender type.
            MessagingCenter.Send(this, message);
        }

        private void Menu_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap 300 ms after a process was opened gives 300 < 500 and is ignored; at 600 ms it
            // goes through.
            if ((DateTime.Now - DateTimeTap).TotalMilliseconds < 500)
            {
                return;
            }

            // Clears the selection so the tapped row does not stay selected.
            Menu.SelectedItem = null;

            //на Android уже срабатывает событие Тап на группе Текст, при смене текущей карточки
            //тапнули на группу - компенсирует приращение времени на событии GroupHeader.Tap
            {
                WmsMenuItem menuItem = e.ItemData as WmsMenuItem;
                // Rows whose data is not a WmsMenuItem, or that have no command, do nothing.
                menuItem?.TappedCommand?.Invoke(sender, e);
            }
        }

        private void Menu_OnGroupCollapsed(object sender, GroupExpandCollapseChangedEventArgs e)
        {
            // Only the first group reported by the event is taken into account.
            var groupName = e.Groups[0].Key.ToString();
            // Prevents duplicate keys; returning here also skips the save.
            if (Settings.MinimizedMenu.Contains(groupName))
            {
                return;
            }

            Settings.MinimizedMenu.Add(e.Groups[0].Key.ToString());
            //триггерим событие для сохранения
            Settings.MinimizedMenu = Settings.MinimizedMenu;
        }

        private void Menu_OnGroupExpanded(object sender, GroupExpandCollapseChangedEventArgs e)
        {
            // Only the first reported group is checked, as in the collapse handler.
            var groupName = e.Groups[0].Key.ToString();
            if (Settings.MinimizedMenu.Contains(groupName))
            {
                Settings.MinimizedMenu.Remove(groupName);
            }

            // Reassigned even when nothing was removed, so a save is triggered on every expand.
            Settings.MinimizedMenu = Settings.MinimizedMenu;
        }
    }
}

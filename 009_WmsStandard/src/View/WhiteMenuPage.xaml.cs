/*
 * Builds a grouped, collapsible process menu and sends MessagingCenter messages so that other
 * screens open when entries are tapped. The constructor starts an async load of process types. The
 * first web request's result is cached in App.AvailableTypes. The types are filtered to those with
 * white-menu access, ordered, and given a trailing Settings entry. A process tap records the last
 * process in settings and sends ProcessesOpen with a configured view model, and further taps
 * within 500 ms are ignored. Group collapse state persists in Settings.MinimizedMenu and is
 * reapplied on load.
 */
using MR.Gestures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.Repository;
using Syncfusion.ListView.XForms;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Tools;
using WmsStandard.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WmsStandard.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhiteMenuPage : WhiteMenuPageXaml
    {
        /// <summary>
        /// Filled by initializeMenuButtons and then bound as the Menu's ItemsSource.
        /// </summary>
        private readonly List<WmsMenuItem> _menuItems = new List<WmsMenuItem>();
        /// <summary>
        /// Time of the last process tap, checked by Menu_OnItemTapped. Because it starts at
        /// construction time, taps in the page's first half second are also ignored.
        /// </summary>
        public DateTime DateTimeTap { get; set; } = DateTime.Now;

        public WhiteMenuPage() 
        {
            InitializeComponent();
            // This is async void, so the constructor returns before the menu items arrive.
            initializeMenuButtons();
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();

            // Refreshes the logged-in user's contact record so that its photo name can become the
            // page icon.
            var contacts =
                await ContactsRepository.UpdateContacts(new List<Contact> {new Contact(Common.CoreStandard.Helpers.Settings.UserLogin)}, true, false);

            ViewModel.Icon = contacts?.FirstOrDefault()?.PhotoName;

            // Reapplies the collapsed groups saved by Menu_OnGroupCollapsed, matching groups by
            // the string form of their keys.
            if (Helpers.Settings.MinimizedMenu.Any())
            {
                var groupResults = Menu.DataSource.Groups
                    .Where(gr => Helpers.Settings.MinimizedMenu.Contains(gr.Key.ToString())).ToList();

                foreach (var groupResult in groupResults)
                {
                    Menu.CollapseGroup(groupResult);
                }
            }
        }

        protected void OpenSettings(object sender, EventArgs e)
        {
            MessagingCenter.Send(ApplicationBase.Current, Messages.OpenSettings);
        }

        protected void Exit(object sender, EventArgs e)
        {
            LogoutUser();
        }

        async void initializeMenuButtons()
        {
            List<ProcessType> processTypes =
                await GetProcessTypesList();
            
            if (processTypes != null)
            {
                // Keeps only types whose MenuAccess equals the white-menu value, ignoring case.
                // Types with null AccessParams or a blank MenuAccess are dropped.
                var processTypesMenu = processTypes.Where(type =>
                    type.ProcessProperties.AccessParams != null &&
                    !string.IsNullOrWhiteSpace(type.ProcessProperties.AccessParams.MenuAccess) &&
                    type.ProcessProperties.AccessParams.MenuAccess.Equals(AccessParams.WHITE_MENU_ACCESS_VALUE,
                        StringComparison.InvariantCultureIgnoreCase)).ToList();
                processTypesMenu.Sort((a, b) => a.ProcessProperties.SortOrder.CompareTo(b.ProcessProperties.SortOrder));

                var menuItems = processTypesMenu.Select(type =>
                    new WmsMenuItem
                    {
                        Text = type.DisplayName, IconUrl = type.IconName, Type = type.Name, GroupName = type.MenuGroup,
                        TapCommand = new Command(_ =>
                        {
                            // Stores the chosen process name and id in settings before the
                            // ProcessesOpen message is sent.
                            Helpers.Settings.LastProcessName = type.Name;
                            Helpers.Settings.LastProcessType = type.Id;

                            var processes = new ProcessesViewModel(type.Name, type.Id)
                            {
                                ProcessProperties = type.ProcessProperties,
                                ShowMultiChoiceButtons = type.ProcessProperties.AccessParams.DefaultMultiChoiceEnableState,
                                ProcessItemProperties = type.ProcessItemProperties,
                                OpenType = type.OpenType,
                                CellarRuleList = type.CellarRuleList
                            };

                            MessagingCenter.Send(ApplicationBase.Current,
                                Messages.ProcessesOpen, processes);
                            // Restarts the 500 ms window, so a repeated tap right after this one
                            // is ignored.
                            DateTimeTap = DateTime.Now;
                        })
                    }).ToList();

                    // The Settings entry does not update DateTimeTap, so tapping it does not start
                    // the 500 ms window.
                    menuItems.Add(new WmsMenuItem
                    {
                        Text = "Settings", Type = "SettingsKey", GroupName = "Settings",
                        TapCommand = new Command(() =>
                        {
                            MessagingCenter.Send(ApplicationBase.Current, Messages.OpenSettings);
                        }
                        )
                    });

                    // OrderBy is a stable sort, so items are grouped by name while the earlier
                    // SortOrder order is kept inside each group. For example, A(SortOrder 2),
                    // B(1), A(1) sorts to B1, A1, A2 and then to A1, A2, B1.
                    _menuItems.AddRange(menuItems.OrderBy(mi => mi.GroupName));
                    
                    Menu.ItemsSource = _menuItems;
            }
        }

        private void openFeedPage(object sender, EventArgs e)
        {
            openPage(Messages.OpenBelralioFeedPage);
        }

        private void openChatPage(object sender, EventArgs args)
        {
            openPage(Messages.OpenBelralioChatsPage);
        }

        private void openProfileMenuPage(object sender, EventArgs args)
        {
            openPage(Messages.OpenBelralioProfilePage);
        }
        
        private void openPage(string message)
        {
            MessagingCenter.Send(this, message);
        }

        void Menu_OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // For example, a tap 300 ms after the last process tap gives 300 < 500 and is dropped.
            if ((DateTime.Now - DateTimeTap).TotalMilliseconds < 500)
            {
                return;
            }

            // Clears the selection before running the tapped item's command. Items without a
            // command are skipped.
            Menu.SelectedItem = null;
            (e.ItemData as WmsMenuItem)?.TapCommand?.Execute(null);
        }
        
        void Menu_OnGroupExpanded(object sender, Syncfusion.ListView.XForms.GroupExpandCollapseChangedEventArgs e)
        {
            string key = e.Groups[0].Key.ToString();
            if (Helpers.Settings.MinimizedMenu.Contains(key))
            {
                Helpers.Settings.MinimizedMenu.Remove(key);
            }
            
            // Assigns the same list back so that the setter of the setting runs, because the
            // in-place Remove does not invoke it.
            Helpers.Settings.MinimizedMenu = Helpers.Settings.MinimizedMenu;
        }

        void Menu_OnGroupCollapsed(object sender, Syncfusion.ListView.XForms.GroupExpandCollapseChangedEventArgs e)
        {
            string key = e.Groups[0].Key.ToString();
            // Keys already stored are skipped, so the list holds each collapsed group once.
            if (Helpers.Settings.MinimizedMenu.Contains(key)) return;

            Helpers.Settings.MinimizedMenu.Add(e.Groups[0].Key.ToString());
            Helpers.Settings.MinimizedMenu = Helpers.Settings.MinimizedMenu;
        }

        private async Task<List<ProcessType>> GetProcessTypesList()
        {
            // Only fetches while the cache is null. If the request yields no types, the cache
            // stays null and the next call tries again.
            if (App.AvailableTypes == null)
            {
                var result = await WebRequestsService.GetProcessTypes();
                WebRequestsService.SetProcessesQuota(result?.Types);
                App.AvailableTypes = result?.Types;
            }

            return App.AvailableTypes;
        }

        /// <summary>
        /// Bound row data for the menu. TapCommand holds the action run from Menu_OnItemTapped.
        /// </summary>
        class WmsMenuItem
        {
            public string Text { get; set; }
            public string IconUrl { get; set; }
            public string Type { get; set; }
            public string GroupName { get; set; }

            public Command TapCommand { get; set; }
        }
    }
}

/*
 * Backs a search-and-pick page: each change of the filter text queries the repository for matching
 * items, fills the view model's AutoCompleteValue list and filters the list view by description. A
 * pick by tap, by the Completed event (barcode match), by scanning or by adding a new element
 * hands the value to a view model callback, clears focus from the search entry and pops the page.
 * _searchVersion is shared by overlapping searches so that only the newest response updates the
 * list. The soft keyboard mode is set to Resize while the page is shown and back to Pan when it
 * leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Tools;
using WmsStandard.Controls;
using WmsStandard.Model;
using WmsStandard.Repository;
using Wms.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Entry = Xamarin.Forms.Entry;
using HeaderItem = Syncfusion.ListView.XForms.HeaderItem;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using ItemType = Syncfusion.ListView.XForms.ItemType;
using SfListView = Syncfusion.ListView.XForms.SfListView;
using SelectionMode = Syncfusion.ListView.XForms.SelectionMode;
using SortDescriptor = Syncfusion.DataSource.SortDescriptor;
using SfPopupLayout = Syncfusion.XForms.PopupLayout.SfPopupLayout;
using PopupStyle = Syncfusion.XForms.PopupLayout.PopupStyle;
using AnimationMode = Syncfusion.XForms.PopupLayout.AnimationMode;
using AppearanceMode = Syncfusion.XForms.PopupLayout.AppearanceMode;
using SfTextInputLayout = Syncfusion.XForms.TextInputLayout.SfTextInputLayout;
using AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode;
using ContainerType = Syncfusion.XForms.TextInputLayout.ContainerType;
using ViewPosition = Syncfusion.XForms.TextInputLayout.ViewPosition;
using DataSource = Syncfusion.DataSource.DataSource;

namespace WmsStandard.View
{
    public partial class NewAutoCompletePage : NewAutoCompletePageXaml
    {
        public NewAutoCompletePage()
        {
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Puts the cursor in the search entry in the list header once the page is loaded.
            focusUnfocus(true);
        }

        protected override void OnAppearing()
        {
            // Resize makes the keyboard shrink the page, so the list stays reachable above it
            // while typing.
            ApplicationBase.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Restores Pan for the pages shown after this one, since the setting is
            // application-wide.
            ApplicationBase.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
            base.OnDisappearing();
        }

        /// <summary>
        /// Focuses (true) or unfocuses (default) the first Entry found inside an SfTextInputLayout
        /// in a header Grid of ListAdd; a HeaderItem whose content is not a Grid ends the whole
        /// scan.
        /// </summary>
        private void focusUnfocus(bool isFocus = false)
        {
            foreach (Xamarin.Forms.View child in ListAdd.Children)
            {
                if (!(child is HeaderItem headerItem))
                    continue;

                if (!(headerItem.Content is Grid headerGrid))
                    return;

                foreach (Xamarin.Forms.View item in headerGrid.Children)
                {
                    var inputLayout = item as SfTextInputLayout;
                    if (!(inputLayout?.InputView is Entry entry))
                        continue;

                    if (isFocus)
                    {
                        entry.Focus();
                        break;
                    }
                    entry.Unfocus();
                    break;
                }
            }
        }

        /// <summary>
        /// InitializeComponent is called only in this constructor, so ListAdd exists only for pages
        /// built with a view model.
        /// </summary>
        public NewAutoCompletePage(NewAutoCompleteViewModel newAutoCompleteViewModel)
            : base(newAutoCompleteViewModel)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bumped on every search; a response is applied only if no newer search has started while
        /// it was awaited.
        /// </summary>
        private int _searchVersion;

        /// <summary>
        /// The handler is async void, so failures are shown as a toast here instead of being lost.
        /// </summary>
        private async void onFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                await resetAutoCompleteValue();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Toast(ex.Message);
            }
        }

        /// <summary>
        /// Runs on every keystroke. A response that arrives after newer text was typed is dropped.
        /// Item and Process are both queried if both are set, and the Process result replaces the
        /// Item result.
        /// </summary>
        private async Task resetAutoCompleteValue()
        {
            // Example: text "a" starts search 1, then "ab" starts search 2; when search 1's
            // response arrives _searchVersion is 2, so it is dropped.
            var version = ++_searchVersion;
            if (ViewModel.Item != null)
            {
                var result = await ContextHelpRepository.CallItemMethod(ViewModel.Item, ViewModel.FieldName, ViewModel.SearchText);
                if (version != _searchVersion)
                    return;
                // An empty or missing result clears the list and returns at once, so Process is
                // then not queried and the entry is not refocused.
                if (result.Values == null || result.Values.Count == 0)
                {
                    ViewModel.AutoCompleteValue = new List<NewAutoCompletePageParams>();
                    return;
                }
                // Name falls back to "" so filterContacts can call ToLower on Description without
                // a null check.
                var rt = result.Values.Select(wc => new NewAutoCompletePageParams
                {
                    Description = wc.Name ?? "",
                    Barcode = wc.Barcode,
                    AssignedValue = wc
                }).ToList();
                ViewModel.AutoCompleteValue = rt;
                // The filter is reassigned and refreshed after each new list, so the visible rows
                // follow the current SearchText.
                if (ListAdd.DataSource != null)
                {
                    ListAdd.DataSource.Filter = filterContacts;
                    ListAdd.DataSource.RefreshFilter();

                    // A single match is offered for confirmation at once, without waiting for a
                    // tap.
                    if (rt.Count == 1)
                    {
                        confirmToAddItem(rt[0]);
                    }
                    else if (rt.Count == 0)
                    {
                        UserDialogs.Instance.Toast("Не найдено элементов!");
                    }
                }

            }

            if (ViewModel.Process != null)
            {
                var result = await ContextHelpRepository.CallProcessMethod(ViewModel.Process, ViewModel.FieldName, ViewModel.SearchText);
                if (version != _searchVersion)
                    return;
                if (result.Values == null || result.Values.Count == 0)
                {
                    ViewModel.AutoCompleteValue = new List<NewAutoCompletePageParams>();
                    return;
                }
                var rt = result.Values.Select(wc => new NewAutoCompletePageParams
                {
                    Description = wc.Name ?? "",
                    Barcode = wc.Barcode,
                    AssignedValue = wc
                }).ToList();
                ViewModel.AutoCompleteValue = rt;
                if (ListAdd.DataSource != null)
                {
                    ListAdd.DataSource.Filter = filterContacts;
                    ListAdd.DataSource.RefreshFilter();

                    if (rt.Count == 1)
                    {
                        confirmToAddItem(rt[0]);
                    }
                    else if (rt.Count == 0)
                    {
                        UserDialogs.Instance.Toast("Не найдено элементов!");
                    }
                }
            }

            // Reached only when no branch returned early.
            focusUnfocus(true);
        }

        /// <summary>
        /// Returns true for every row while the search text is blank; otherwise a case-insensitive
        /// substring test on Description, e.g. "bo" keeps "Box 12". Rows of any other type are
        /// hidden.
        /// </summary>
        private bool filterContacts(object obj)
        {
            if (string.IsNullOrWhiteSpace(ViewModel.SearchText))
            {
                return true;
            }

            if (!(obj is NewAutoCompletePageParams contact))
            {
                return false;
            }

            return contact.Description.ToLower().Contains(ViewModel.SearchText.ToLower());
        }

        /// <summary>
        /// Steps run in order: optional yes/no prompt, optional CheckValid, then AfterTapped; a
        /// "No" or a failed check leaves the page open. Only whether QuestionYesNo is non-blank
        /// matters; the prompt shows the item's description.
        /// </summary>
        private async void confirmToAddItem(NewAutoCompletePageParams item)
        {
            if (item == null) return;

            if (!string.IsNullOrWhiteSpace(ViewModel.QuestionYesNo))
            {
                var res = await UserDialogs.Instance.ConfirmAsync("Сохранить ..? (" + item.Description + ")", null, "Да", "Нет");
                if (!res)
                {
                    return;
                }
            }

            if (ViewModel.CheckValid != null && !await ViewModel.CheckValid(item))
            {
                return;
            }

            ViewModel.AfterTapped?.Invoke(item.AssignedValue);
            focusUnfocus();
            Navigation.SmartPop();
        }

        /// <summary>
        /// Taps on header, footer or group rows are ignored; only data records are confirmed.
        /// </summary>
        private void itemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.ItemType != ItemType.Record) return;
            confirmToAddItem(e.ItemData as NewAutoCompletePageParams);
        }

        private void clearButtonClicked(object sender, EventArgs e)
        {
            // The binding change raises the filter's TextChanged, which starts a new search with
            // empty text.
            ViewModel.SearchText = string.Empty;
        }

        /// <summary>
        /// On Completed, the first loaded entry whose Barcode matches the typed text per CompareEx
        /// is picked without confirmation or CheckValid; with no match nothing happens.
        /// </summary>
        private void searchTextInputLayoutCompleted(object sender, EventArgs e)
        {
            var search = ViewModel.SearchText;

            foreach (var ss in ViewModel.AutoCompleteValue)
            {
                if (!ss.Barcode.CompareEx(search))
                    continue;

                ViewModel.AfterTapped?.Invoke(ss.AssignedValue);
                focusUnfocus();
                Navigation.SmartPop();
                return;
            }
        }

        private void addNewButtonClicked(object sender, EventArgs e)
        {
            // Header, border and both buttons share the application's main colour.
            var style = new PopupStyle
            {
                HeaderBackgroundColor = ApplicationBase.Current.MainAppColor,
                HeaderFontAttribute = FontAttributes.Bold,
                HeaderFontSize = 20,
                HeaderTextAlignment = TextAlignment.Center,
                HeaderTextColor = Color.White,
                AcceptButtonTextColor = Color.White,
                DeclineButtonTextColor = Color.White,
                AcceptButtonBackgroundColor = ApplicationBase.Current.MainAppColor,
                DeclineButtonBackgroundColor = ApplicationBase.Current.MainAppColor,
                CornerRadius = 5,
                BorderColor = ApplicationBase.Current.MainAppColor,
                BorderThickness = 1
            };
            var contentInputLayout = new SfTextInputLayout()
            {
                Padding = 10,
                BackgroundColor = Color.Transparent,
                ContainerBackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                InputView = new Entry { BackgroundColor = Color.Transparent, Placeholder = "Новый элемент" }
            };
            // The same input layout serves as the popup's template content and as Content, which
            // AddNewElement reads back to get the typed text.
            var popup = new SfPopupLayout
            {
                PopupView =
                {
                    Margin = 5,
                    ShowCloseButton = false,
                    HeaderTitle = ViewModel.NewElementTextPlaceholder,
                    PopupStyle = style,
                    AnimationMode = AnimationMode.SlideOnBottom,
                    AppearanceMode = AppearanceMode.TwoButton,
                    ContentTemplate = new DataTemplate(() => contentInputLayout),
                    AcceptButtonText = "Добавить",
                    AcceptCommand = AddNewElement,
                    DeclineButtonText = "Отменить",
                    DeclineCommand = CancelAddNewElement
                },
                Content = contentInputLayout
            };
            popup.Show();
        }

        private Command _cancelAddNewElement;
        /// <summary>
        /// Created once and cached, so every binding gets the same instance; it only closes the
        /// popup passed as the command parameter.
        /// </summary>
        public Command CancelAddNewElement => _cancelAddNewElement ?? (_cancelAddNewElement = new Command(sender =>
        {
            if (!(sender is SfPopupLayout popupLayout))
            {
                return;
            }

            popupLayout.IsOpen = false;
        }));

        private Command _addNewElement;
        /// <summary>
        /// Expects the SfPopupLayout as its parameter; if the layout, entry or non-blank text is
        /// missing it returns and the popup stays open.
        /// </summary>
        public Command AddNewElement => _addNewElement ?? (_addNewElement = new Command(async sender =>
        {
            if (!(sender is SfPopupLayout popupLayout))
            {
                return;
            }

            if (!(popupLayout.Content is SfTextInputLayout inputLayout))
            {
                return;
            }

            if (!(inputLayout.InputView is Entry entry))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(entry?.Text))
            {
                return;
            }

            // The typed text goes to AfterAddNewElement as it was entered, without trimming.
            ViewModel.AfterAddNewElement?.Invoke(entry.Text);
            focusUnfocus();
            Navigation.SmartPop();
        }));

        private void scanCodeButtonClicked(object sender, EventArgs e)
        {
            // The scanner is reached through a "ScanBarcode" message sent from the application
            // object; the handler that starts the scan and calls back is registered elsewhere.
            MessagingCenter.Send(ApplicationBase.Current, "ScanBarcode", new Action<string>(result =>
            {
                if (string.IsNullOrEmpty(result))
                {
                    return;
                }

                // With no ScanCodeClicked callback res is null, Convert.ToBoolean gives false and
                // the page stays open; it closes only when the callback returns true.
                var res = ViewModel.ScanCodeClicked?.Invoke(result);
                if (Convert.ToBoolean(res))
                {
                    focusUnfocus();
                    Navigation.SmartPop();
                }
            }));
        }
    }
}

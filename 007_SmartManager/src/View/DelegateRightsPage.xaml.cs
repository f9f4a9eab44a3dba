/*
 * Lets the user delegate rights. They pick a responsible user on a pushed ChooseUserPage, set from
 * and to dates with pickers that open and close, and confirm with a Done toolbar item. Each choice
 * is written straight into the view model. On confirm, the handler first requires a selected user,
 * then runs DelegateRights behind a loading message, and finally closes the modal or shows an
 * error toast.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.CoreStandard.ViewModel;
using SmartManager.Controls;
using Common.CoreStandard.Controls;
using Common.CoreStandard.View;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Acr.UserDialogs;

namespace SmartManager.View
{
	/// <summary>
	/// Closes the generic base page over DelegateRightsViewModel, so the partial page class has a
	/// non-generic base type.
	/// </summary>
	public class DelegateRightsPageXaml : BaseContentPage<ViewModel.DelegateRightsViewModel> { }

    public partial class DelegateRightsPage : DelegateRightsPageXaml
    {
        public DelegateRightsPage()
        {
            InitializeComponent();
            var delegateRightsItem = new ToolbarItem { Text = Properties.Resources.Done };
            if (Device.RuntimePlatform == Device.iOS)
            {
                delegateRightsItem.Priority = -1;
            }
            delegateRightsItem.Clicked += onDelegateClicked;
            ToolbarItems.Add(delegateRightsItem);
        }

        async void onChooseUserClick(object sender, EventArgs e)
        {
            var AssignToPage = new ChooseUserPage(ViewModel.AllUsers, Properties.Resources.SpecifyResponsible, Properties.Resources.ResponsibleEllipsis);
            AssignToPage.OnUserChoosed += (o, args) =>
            {
                // A null user leaves the previous selection unchanged.
                if (args.CurrentUser != null)
                    ViewModel.SelectedUser = args.CurrentUser;
            };
            await Navigation.PushAsync(AssignToPage);
        }

        void onChooseDateFromClick(object sender, EventArgs e)
        {
            onChooseDate(ViewModel.DateFrom, dateFromPicker);
        }

        void onChooseDateToClick(object sender, EventArgs e)
        {
            onChooseDate(ViewModel.DateTo, dateToPicker);
        }

        /// <summary>
        /// A closed picker opens at the given date, or at now plus one day when the date is still
        /// DateTime.MinValue; an open picker just closes. For example, an unset DateFrom at 10:00
        /// Monday opens at 10:00 Tuesday.
        /// </summary>
        void onChooseDate(DateTime date, DatePickerView datePicker)
        {
            if (!datePicker.IsOpen)
            {
                var selDate = date == DateTime.MinValue ? DateTime.Now.AddDays(1) : date;
                datePicker.Date = selDate;
                datePicker.IsOpen = true;
            }
            else
            {
                datePicker.IsOpen = false;
            }
        }
        /// <summary>
        /// Dates go straight to the view model; DateFrom is not checked against DateTo here.
        /// </summary>
        void onDateFromSelected(object sender, DateSelectedEventArgs e)
        {
            ViewModel.DateFrom = e.Date;
        }

        void onDateToSelected(object sender, DateSelectedEventArgs e)
        {
            ViewModel.DateTo = e.Date;
        }

        async void onDelegateClicked(object sender, EventArgs e)
        {
            // Checked before DelegateRights runs, so the command never starts without a recipient.
            if (ViewModel.SelectedUser == null)
            {
                ApplicationBase.Current.ShowToast(Properties.Resources.SpecifyUser);
                return;
            }
            // True closes the modal; false shows an error toast and leaves the page open for
            // another try.
            if (await ViewModel.DelegateRights().ExecuteWithLoading(Properties.Resources.DelegatingRights))
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                ApplicationBase.Current.ShowToast(Properties.Resources.ErrorWhileDelegatingRights);
            }
        }
    }
}

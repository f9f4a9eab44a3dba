/*
 * Page for creating a new analytics entry, bound to a view model exposed as ViewModel. The Create
 * button runs onAddTapped, which rejects an empty name, runs AddAnalytics behind a loading
 * indicator, then either flags the view model as new and raises OnAnalyticsAdded or shows an error
 * toast. Picked dates are written straight into ViewModel.DateFrom and DateTo.
 */
using SmartManager.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using Common.CoreStandard;
using Common.CoreStandard.Helpers;

namespace SmartManager.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddAnalyticsPage : AddAnalyticsPageXaml
	{
		public AddAnalyticsPage()
		{
			InitializeComponent();

			On<iOS>().SetLargeTitleDisplay(Xamarin.Forms.PlatformConfiguration.iOSSpecific.LargeTitleDisplayMode.Never);
			On<iOS>().SetUseSafeArea(true);


			Title = Properties.Resources.NewAnalytics;

			AddDoneButton(Properties.Resources.Create, null, onAddTapped);
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			nameEditor.Focus();
		}

		private async void onAddTapped(object sender, EventArgs args)
		{
			// Check if the name is empty or not
			if (string.IsNullOrEmpty(nameEditor.Text))
            {
				ApplicationBase.Current.ShowToast(Properties.Resources.SpecifyAnalyticsTitle, Acr.UserDialogs.ToastPosition.Bottom);

				return;
			}

			// ExecuteWithLoading awaits the add and yields its bool result; on false, IsNew stays
			// untouched and only a toast appears.
			bool added = await ViewModel.AddAnalytics().ExecuteWithLoading(Properties.Resources.AddingAnalytics);
			if (added)
			{
				ViewModel.IsNew = true;

				// IsNew is set before raising so subscribers receive the view model already
				// flagged.
				OnAnalyticsAdded?.Invoke(this, new AnalyticsEventArgs (ViewModel));
			}
			else
			{
				ApplicationBase.Current.ShowToast(Properties.Resources.ErrorWhileAddingAnalytics, Acr.UserDialogs.ToastPosition.Bottom);
			}
		}
		public event EventHandler<AnalyticsEventArgs> OnAnalyticsAdded;
		
		private void onChooseDateFromClick(object sender, EventArgs e)
		{
		}
		private void onChooseDateToClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Toggles the picker: when closed it opens at the given date, or at the current time if
		/// the date is DateTime.MinValue; when open it closes.
		/// </summary>
		private void onChooseDate(DateTime date, Common.CoreStandard.Controls.DateTimePickerView dateTimePicker)
		{
			if (!dateTimePicker.IsOpen)
			{
				// If no date has been selected
				DateTime startDate = date == DateTime.MinValue ? DateTime.Now : date;
				dateTimePicker.Date = startDate;

				dateTimePicker.IsOpen = true;
			}
			else
			{
				dateTimePicker.IsOpen = false;
			}
		}
		/// <summary>
		/// No check is made that DateFrom precedes DateTo.
		/// </summary>
		private void onDateFromSelected(object sender, Common.CoreStandard.Controls.DateSelectedEventArgs e)
		{
			ViewModel.DateFrom = e.Date;
		}
		private void onDateToSelected(object sender, Common.CoreStandard.Controls.DateSelectedEventArgs e)
		{
			ViewModel.DateTo = e.Date;
		}
		
		private async void chooseFolderTapped(object sender, EventArgs e)
		{
		}
	}
}

using System;
using Acr.UserDialogs;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Common.CoreStandard.View
{
	public partial class DepositSignAuthPage : DepositSignAuthPageXaml
	{
		bool _afterDepositSignAppLaunched;

		public System.Func<object> OnDisappearingEvent;

		public DepositSignAuthPage()
		{
		}

		public DepositSignAuthPage(DepositSignAuthViewModel viewModel) : base(viewModel)
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			ApplicationBase.Current.OnResumeEvent += onResume;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			ApplicationBase.Current.OnResumeEvent -= onResume;

			OnDisappearingEvent?.Invoke();
		}

		private async void onResume(object sender, EventArgs e)
		{

			if (_afterDepositSignAppLaunched)
			{
				if (Xamarin.Essentials.Clipboard.HasText)
				{
					TwoFactorEntry.Text = await Xamarin.Essentials.Clipboard.GetTextAsync();
				}
				
				_afterDepositSignAppLaunched = false;
			}

		}

		async void CustomButton_Clicked(object sender, EventArgs e)
		{
			var result = await ViewModel.TryAuth();


			if (result.Success)
			{

				ViewModel.AfterLogin?.Invoke(result);

				await Navigation.PopModalAsync();
			}
			else
			{
				UserDialogs.Instance.Toast(result.ErrorMessage);
			}

		}

		private async void onTwoFactorButtonClicked(object sender, EventArgs e)
		{

			await Xamarin.Essentials.Clipboard.SetTextAsync(string.Empty);


			var appUrl = Device.RuntimePlatform == Device.Android ? "depositsign.com" : "depositsign://";

			_afterDepositSignAppLaunched = await DependencyService.Get<IAppHandler>().LaunchApp(appUrl);

			if (!_afterDepositSignAppLaunched)
			{
				var marketUrl = Device.RuntimePlatform == Device.Android ? "market://details?id=depositsign.com" : "https://apps.apple.com/us/app/depositsign/id1520024085";

				await Launcher.TryOpenAsync(new Uri(marketUrl));
			}


		}
	}
}

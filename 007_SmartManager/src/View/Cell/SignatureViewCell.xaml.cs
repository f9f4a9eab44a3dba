using System;
using SmartManager.ViewModel;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell
{
    /// <summary>
    /// One signature of an attachment; tapping its status icon verifies it again.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureViewCell : Common.CoreStandard.Controls.NonSelectableViewCell
    {
        public SignatureViewCell()
        {
            InitializeComponent();
        }

        async void onVerifyTapped(object sender, EventArgs e)
        {
            if (BindingContext is SignatureViewModel signature && !signature.IsRefreshing)
                await signature.Verify();
        }
    }
}

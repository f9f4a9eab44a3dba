/*
 * Shows a detail page for one item. The constructor copies the passed values onto the view model,
 * and on load the page restacks its title grid on phones only, then asks the view model to load
 * the attachment.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdditionalInfoPage : AdditionalInfoPageXaml
    {
        public AdditionalInfoPage(string arso, string keyValue, string kidCopy, string caption, bool hasDate, string date)
        {
            InitializeComponent();

            ViewModel.Arso = arso;
            ViewModel.KeyValue = keyValue;
            ViewModel.KidCopy = kidCopy;
            ViewModel.Caption = caption;
            ViewModel.HasDate = hasDate;
            ViewModel.Date = date;
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();

            // The layout change runs before the await, so the title is rearranged before the
            // attachment loads.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                initTitlePhone();
            }

            await ViewModel.LoadAttachment();
        }

        private void initTitlePhone()
        {
            // Clearing the definitions and removing both children lets them be re-added in one
            // column: nameTitle in row 0, and dateTitleGrid in a second auto row only when HasDate
            // is true.
            titleGrid.RowDefinitions.Clear();
            titleGrid.ColumnDefinitions.Clear();

            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            titleGrid.Children.Remove(nameTitle);
            titleGrid.Children.Remove(dateTitleGrid);

            titleGrid.Children.Add(nameTitle, 0, 0);

            if (ViewModel.HasDate)
            {
                titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                titleGrid.Children.Add(dateTitleGrid, 0, 1);
            }
        }

        private void onBackClicked(object sender, EventArgs e)
        {
            // Back returns to the previous page on the navigation stack.
            Navigation.PopAsync();
        }
    }
}

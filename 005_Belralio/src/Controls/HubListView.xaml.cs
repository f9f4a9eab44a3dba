using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using Common.CoreStandard.Converters;
using Belralio.ViewModel;
using Belralio.View;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;


namespace Belralio.Controls
{
    [XamlFilePath("Controls\\HubListView.xaml")]
    public partial class HubListView : ListView
    {
        DateTime _lastDateTimeOnLoading;
        public HubListView() : base(ListViewCachingStrategy.RetainElement)
        {
            _lastDateTimeOnLoading = DateTime.Now;
            InitializeComponent();

            ItemTemplate = new DataTemplateSelector() { Selector = (item) => onSelectTemplate(item) }.Template;
        }

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("DateToString", new DateToStringShort());

            var cardPadding = new OnPlatform<Thickness>();
            cardPadding.Platforms.Add(new On { Platform = new List<string> { "iOS", "UWP" }, Value = "0,0,0,8" });
            cardPadding.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "4,6" });
            resources.Add("CardPadding", cardPadding);

            var cardSpacing = new OnPlatform<double>();
            cardSpacing.Platforms.Add(new On { Platform = new List<string> { "iOS", "UWP" }, Value = "0" });
            cardSpacing.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "4" });
            resources.Add("CardSpacing", cardSpacing);

            resources.Add("HubTemplate", new DataTemplate(LoadHubTemplate));
            resources.Add("RehubTemplate", new DataTemplate(LoadRehubTemplate));
            resources.Add("QuoteTemplate", new DataTemplate(LoadQuoteTemplate));

            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.None;
            ItemAppearing += onHubOnScreenAppearing;
            ItemSelected += hubListOnItemSelected;
        }

        private DataTemplate onSelectTemplate(object item)
        {
            var hubViewModel = item as HubViewModel;
            if (hubViewModel == null)
                return (DataTemplate)Resources["HubTemplate"];

            // On fait le choix sur le type en dur ici mais on pourrait affiner aussi sur la propriété d'un enum si besoin est dans le futur
            // ou être plus fin que le simple HubType a "S" ou a "Q"
            switch (hubViewModel.HubType)
            {
                // "S" gets the repost card and "Q" the quote card; any other value gets the plain
                // card.
                case "S":
                    return (DataTemplate)Resources["RehubTemplate"];
                case "Q":
                    return (DataTemplate)Resources["QuoteTemplate"];
                default:
                    return (DataTemplate)Resources["HubTemplate"];
            }
        }

        private void hubListOnItemSelected(object sender, SelectedItemChangedEventArgs arguments)
        {
            var selectedHubViewModel = arguments.SelectedItem as HubViewModel;
            if (selectedHubViewModel == null)
                return;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new HubPage(selectedHubViewModel));
            });

            // Clearing the selection lets the same post be tapped again; this raises ItemSelected
            // with null, which the null check above returns on.
            SelectedItem = null;
        }

        private void onHubOnScreenAppearing(object sender, ItemVisibilityEventArgs itemVisibilityEventArgs)
        {
            // Paging needs both a timeline view model as BindingContext and an IList as
            // ItemsSource.
            var viewModel = BindingContext as TimelineViewModelBase<HubViewModel>;
            if (viewModel == null)
                return;

            var itemsList = ItemsSource as IList;
            if (itemsList == null)
                return;

            // Loads older posts only when the last item appears, more than 3 seconds have passed
            // since the previous load or since construction, and the view model reports more data.
            if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3 && viewModel.HasMoreData && itemVisibilityEventArgs.Item == itemsList[itemsList.Count - 1])
            {
                // Hack - On attend un refresh en cours s'il y en a un pour éviter les comportement de temps en temps bizarres
                if (viewModel.IsBusy)
                    return;

                // Stamped before the command runs, so further appearing events in the next 3
                // seconds are ignored; returning while busy leaves the stamp unchanged.
                _lastDateTimeOnLoading = DateTime.Now;
                BatchBegin();

                viewModel.LoadPreviousElementsCommand.Execute(null);

                BatchCommit();

                // Hack - iOS GRR - on lui demande de se recaller sur le ScrollToPosition.End à chaque fois
                // (car d'un seul coup il prend l'item de la fin en ScrollToPosition.MakeVisible sd son dimensionnement primaire sûrement)
                // C'était pas ok en wifi, ça l'était grâce à la 3G 4G
                if (Device.RuntimePlatform == Device.iOS)
                    ScrollTo(itemVisibilityEventArgs.Item, ScrollToPosition.End, false);
            }

        }
    }
}

/*
 * Builds the Logistics page in code: registers the page by name, then fills a grid with a bound,
 * selectable manifest list, a label shown while NoItems is true and a loader shown while IsBusy is
 * true.
 */
using System;
using Plugin.NFC;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using Xamarin.CommunityToolkit.Extensions;
using Rg.Plugins.Popup.Services;

namespace DorraTra.Views.ShippingPages.Manifests
{
    public partial class LogisticsManifestsPage : ContentPage
    {
        private LogisticsManifestsPage LogisticsManifests;

        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("LogisticsManifests", this);
            if (StyleId == null)
                StyleId = "LogisticsManifests";
            LogisticsManifests = this;

            BackgroundColor = Color.Black;
            SetBinding(TitleProperty, Translate("Logistics"));

            var refreshItem = new RefreshToolbarItem();
            refreshItem.Clicked += RefreshToolbarItem_Clicked;
            ToolbarItems.Add(refreshItem);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });

            var manifestsList = new ListView();
            Grid.SetRow(manifestsList, 1);
            Grid.SetRowSpan(manifestsList, 4);
            Grid.SetColumn(manifestsList, 1);
            manifestsList.SetBinding(ListView.ItemsSourceProperty, "Manifests");
            manifestsList.SetBinding(ListView.SelectedItemProperty, "SelectedManifest", BindingMode.TwoWay);
            manifestsList.HasUnevenRows = true;

            manifestsList.ItemTemplate = LoadDataTemplate();
            grid.Children.Add(manifestsList);

            var noItemsLabel = new Label();
            Grid.SetColumn(noItemsLabel, 1);
            Grid.SetRow(noItemsLabel, 2);
            noItemsLabel.SetBinding(VisualElement.IsVisibleProperty, "NoItems");
            noItemsLabel.SetBinding(Label.TextProperty, Translate("NoLogisticsManifests"));
            noItemsLabel.TextColor = Color.White;
            noItemsLabel.VerticalOptions = LayoutOptions.Center;
            noItemsLabel.HorizontalOptions = LayoutOptions.Center;
            noItemsLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            noItemsLabel.HorizontalTextAlignment = TextAlignment.Center;
            grid.Children.Add(noItemsLabel);

            var busyLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(busyLayout, 1);
            Grid.SetRowSpan(busyLayout, 3);
            Grid.SetColumn(busyLayout, 1);

            var loader = new Loader
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            loader.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            busyLayout.Children.Add(loader);
            grid.Children.Add(busyLayout);

            Content = grid;
        }

        private static BindingBase Translate(string key)
        {
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}

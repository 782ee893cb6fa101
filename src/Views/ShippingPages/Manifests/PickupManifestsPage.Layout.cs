/*
 * Builds the page in code: a grid holding a bound manifest list, an empty-state label and a busy
 * loader.
 */
using DorraTra.CustomControls;
using Xamarin.Forms.Internals;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    public partial class PickupManifestsPage : ContentPage
    {
        private PickupManifestsPage PickupManifests;

        /// <summary>
        /// Registers the page under its own name in a new name scope before building the controls.
        /// </summary>
        private void InitializeComponent()
        {
            PickupManifests = this;
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("PickupManifests", this);
            this.PickupManifests.BackgroundColor = Color.Black;

            this.SetBinding(Page.TitleProperty, new TranslateExtension { Text = "Pickup" }.ProvideValue(null));

            ToolbarItem refreshToolbarItem = new RefreshToolbarItem();
            refreshToolbarItem.Clicked += RefreshToolbarItem_Clicked;
            this.ToolbarItems.Add(refreshToolbarItem);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(20)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(20)
            });

            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(5)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(40)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Star
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(40)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(5)
            });

            var manifestsList = new ListView
            {
                HasUnevenRows = true,

                ItemTemplate = new DataTemplate(new ManifestTemplate { ancestors = new object[] { this } }.LoadDataTemplate),
            };
            Grid.SetRow(manifestsList, 1);
            Grid.SetRowSpan(manifestsList, 4);
            Grid.SetColumn(manifestsList, 1);
            manifestsList.SetBinding(ListView.ItemsSourceProperty, "Manifests");
            manifestsList.SetBinding(ListView.SelectedItemProperty, "SelectedManifest", BindingMode.TwoWay);
            grid.Children.Add(manifestsList);

            var noItemsLabel = new Label
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(noItemsLabel, 1);
            Grid.SetRow(noItemsLabel, 2);
            noItemsLabel.SetBinding(VisualElement.IsVisibleProperty, "NoItems");
            noItemsLabel.SetBinding(Label.TextProperty, new TranslateExtension { Text = "NoPickupManifests" }.ProvideValue(null));
            grid.Children.Add(noItemsLabel);

            var layoutActivityIndicator = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(layoutActivityIndicator, 1);
            Grid.SetRowSpan(layoutActivityIndicator, 3);
            Grid.SetColumn(layoutActivityIndicator, 1);

            var activityIndicator = new Loader
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            layoutActivityIndicator.Children.Add(activityIndicator);
            grid.Children.Add(layoutActivityIndicator);

            this.Content = grid;
        }
    }
}

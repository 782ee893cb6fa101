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

        private void InitializeComponent()
        {
            PickupManifests = this;
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("PickupManifests", this);
            this.PickupManifests.BackgroundColor = Color.Black;

            this.SetBinding(Page.TitleProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Pickup" }).ProvideValue(null));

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
                Width = new GridLength(1, GridUnitType.Star)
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
                Height = new GridLength(1, GridUnitType.Star)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(40)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(5)
            });

            var palletHeadersList = new ListView
            {
                HasUnevenRows = true,

                ItemTemplate = new DataTemplate(new gj { parentValues = new object[] { this } }.LoadDataTemplate),
            };
            Grid.SetRow(palletHeadersList, 1);
            Grid.SetRowSpan(palletHeadersList, 4);
            Grid.SetColumn(palletHeadersList, 1);
            palletHeadersList.SetBinding(ListView.ItemsSourceProperty, "Manifests");
            palletHeadersList.SetBinding(ListView.SelectedItemProperty, "SelectedManifest", BindingMode.TwoWay);
            grid.Children.Add(palletHeadersList);

            var noAllocationMessage = new Label
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(noAllocationMessage, 1);
            Grid.SetRow(noAllocationMessage, 2);
            noAllocationMessage.SetBinding(VisualElement.IsVisibleProperty, "NoItems");
            noAllocationMessage.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "NoPickupManifests" }).ProvideValue(null));
            grid.Children.Add(noAllocationMessage);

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

using DorraTra.CustomControls;
using DorraTra.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    public partial class PickupManifestsPage : ContentPage
    {
        private void InitializeComponent()
        {
            PickupManifests = this;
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

                ItemTemplate = new DataTemplate(() =>
                {
                    Grid layout = new Grid
                    {
                        Padding = new Thickness(0, 20, 0, 20),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        WidthRequest = this.Width * 0.9
                    };
                    layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                    layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                    layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                    var PalletNumber = new Label
                    {
                        FontSize = 20,
                        TextColor = Color.White
                    };
                    Grid.SetColumnSpan(PalletNumber, 3);
                    PalletNumber.SetBinding(Label.TextProperty, "PalletNumber");
                    layout.Children.Add(PalletNumber);

                    var ToLocation = new Label
                    {
                        FontSize = 17,
                        VerticalOptions = LayoutOptions.Center
                    };
                    Grid.SetRow(ToLocation, 1);
                    ToLocation.SetBinding(Label.TextProperty, "ToLocation", stringFormat: "{0}:");
                    layout.Children.Add(ToLocation);

                    var ToLocationValue = new Label
                    {
                        FontSize = 15,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };
                    Grid.SetRow(ToLocationValue, 1);
                    Grid.SetColumn(ToLocationValue, 1);
                    ToLocationValue.SetBinding(Label.TextProperty, "ToValue");
                    layout.Children.Add(ToLocationValue);

                    var FromLocation = new Label
                    {
                        FontSize = 17,
                        VerticalOptions = LayoutOptions.Center
                    };
                    Grid.SetRow(FromLocation, 2);
                    FromLocation.SetBinding(Label.TextProperty, "FromLocation", stringFormat: "{0}:");
                    layout.Children.Add(FromLocation);

                    var FromValueLocation = new Label
                    {
                        FontSize = 15,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };
                    Grid.SetRow(FromValueLocation, 2);
                    Grid.SetColumn(FromValueLocation, 1);
                    FromValueLocation.SetBinding(Label.TextProperty, "FromValue");
                    layout.Children.Add(FromValueLocation);

                    var BarcodeGenerator = new Image
                    {
                        WidthRequest = 125,
                        HeightRequest = 125,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    IQRCodeGenerator gen = DependencyService.Get<IQRCodeGenerator>();
                    BarcodeGenerator.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    BarcodeGenerator = gen.GenerateBarcode("www.google.com", 125, 125);
                    Grid.SetRow(BarcodeGenerator, 1);
                    Grid.SetRowSpan(BarcodeGenerator, 2);
                    Grid.SetColumn(BarcodeGenerator, 2);
                    layout.Children.Add(BarcodeGenerator);

                    return layout;
                }),
            };
            Grid.SetRow(palletHeadersList, 1);
            Grid.SetRowSpan(palletHeadersList, 4);
            Grid.SetColumn(palletHeadersList, 1);
            palletHeadersList.SetBinding(ListView.ItemsSourceProperty, "PalletHeaderNeedsMoved");
            palletHeadersList.SetBinding(ListView.SelectedItemProperty, "SelectedQtyPart", BindingMode.TwoWay);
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

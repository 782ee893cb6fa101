/*
 * Builds a shipping menu page with two icon tiles, each titled from the current localization
 * resources and given a tap command. A tap awaits Helper.VibrateButtonClick on the tile, then
 * pushes the matching page onto the navigation stack. On each size allocation the grid height is
 * recomputed so every row is as tall as the MoveLots tile is wide.
 */
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShippingPage : ContentPage
    {
        /// <summary>
        /// Titles are read from this manager once, in the constructor, as plain strings.
        /// </summary>
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;

        /// <summary>
        /// ShippingPage
        /// </summary>
        public ShippingPage()
        {
            // Must run first: MoveLots, ShipmentManifest and mainGrid come from the XAML and are
            // set up here.
            InitializeComponent();
            this.BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            MoveLots.Title = lrm.GetValue("MoveLots");
            MoveLots.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            MoveLots.FontSize = "60";
            MoveLots.Value = "\uf4ce";
            MoveLots.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => { await MoveLotsAsync(MoveLots); })
            });

            ShipmentManifest.Title = lrm.GetValue("ShipmentManifest");
            ShipmentManifest.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            ShipmentManifest.FontSize = "60";
            ShipmentManifest.Value = "\uf46D";
            ShipmentManifest.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => { await ShipmentManifestAsync(ShipmentManifest); })
            });
        }

        /// <summary>
        /// Move lots
        /// </summary>
        /// <param name="contentView">ContentView</param>
        private async System.Threading.Tasks.Task MoveLotsAsync(ContentView contentView)
        {
            // The returned task is awaited, so the push below starts only after it completes.
            await Helper.VibrateButtonClick(contentView);

            await Navigation.PushAsync(new WarehousePages.Lots.MainPage());
        }

        /// <summary>
        /// Shipment manifest
        /// </summary>
        private async System.Threading.Tasks.Task ShipmentManifestAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);
      
            await Navigation.PushAsync(new ShippingPages.Manifests.MainPage());
        }

        /// <summary>
        /// On size allocated
        /// </summary>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var columns = mainGrid.ColumnDefinitions.Count;
            var rows = mainGrid.RowDefinitions.Count;
            // Without rows the formula would yield a negative height (minus RowSpacing).
            if (columns > 0 && rows > 0)
            {
                // Square rows with spacing only between them: width 100, spacing 10, 2 rows gives
                // (110 * 2) - 10 = 210.
                mainGrid.HeightRequest = ((MoveLots.Width + mainGrid.RowSpacing) * rows) - mainGrid.RowSpacing;
            }
        }
    }
}

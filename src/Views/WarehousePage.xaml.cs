/*
 * Builds the warehouse menu: the constructor gives five tiles a localized title, an icon font, a
 * size and a glyph, and wires taps on three of them. Each tap runs a helper that first awaits the
 * vibration feedback from Helper on the tapped tile, then pushes the matching page onto the
 * navigation stack. OnSizeAllocated then sizes the grid so each row is as tall as a tile is wide.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorraTra.Views.WarehousePages.Lots;
using DorraTra.Views.SharedPages.Items;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;

namespace DorraTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarehousePage : ContentPage
    {
        /// <summary>
        /// Titles are read from this manager once, in the constructor, and assigned as plain
        /// strings.
        /// </summary>
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        public WarehousePage()
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            ItemLookup.Title = lrm.GetValue("ItemLookup");
            ItemLookup.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            ItemLookup.FontSize = "60";
            ItemLookup.Value = "\uF466";
            // The async lambda is wrapped in a Command so the tap can await the helper, which
            // keeps feedback ahead of navigation.
            ItemLookup.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await ItemLookupAsync(ItemLookup);
                })
            });

            Transfers.Title = lrm.GetValue("Transfers");
            Transfers.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            Transfers.FontSize = "60";
            Transfers.Value = "\uF362";

            Receiving.Title = lrm.GetValue("Receiving");
            Receiving.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            Receiving.FontSize = "60";
            Receiving.Value = "\uF4DE";

            LotLookup.Title = lrm.GetValue("LotLookup");
            LotLookup.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            LotLookup.FontSize = "60";
            LotLookup.Value = "\uF468";
            LotLookup.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await LotLookupAsync(LotLookup);
                })
            });


            MoveLots.Title = lrm.GetValue("MoveLots");
            MoveLots.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            MoveLots.FontSize = "60";
            MoveLots.Value = "\uF4CE";
            MoveLots.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await MoveLotsAsync(MoveLots);
                })
            });
        }
        /// <summary>
        /// Vibration feedback on the tapped tile is awaited before the lot-moving page is pushed.
        /// </summary>
        private async Task MoveLotsAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);
            await Navigation.PushAsync(new WarehousePages.Lots.MainPage());
        }

        private async Task ItemLookupAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);
            await Navigation.PushAsync(new ItemLookupPage());
        }
        private async Task LotLookupAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);
            await Navigation.PushAsync(new LotLookupPage());
        }

        /// <summary>
        /// Runs on each layout pass, so the grid height follows the current tile width.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var columns = mainGrid.ColumnDefinitions.Count;
            var rows = mainGrid.RowDefinitions.Count;
            // Skips sizing when the grid has no rows or columns.
            if (columns > 0 && rows > 0)
            {
                // Every row is sized to the ItemLookup tile's width, plus spacing between rows
                // only. With width 100, spacing 10 and 3 rows: (100 + 10) * 3 - 10 = 320.
                mainGrid.HeightRequest = (ItemLookup.Width + mainGrid.RowSpacing) * rows - mainGrid.RowSpacing;
            }
        }
    }
}

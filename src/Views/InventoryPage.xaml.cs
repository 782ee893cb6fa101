/*
 * Builds the inventory page by setting a background image, a localized title and a font icon glyph
 * on the InventoryCount tile, then sizes the grid's height from that tile's width whenever the
 * page is laid out.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class InventoryPage : ContentPage
    {
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        public InventoryPage()
        {
            InitializeComponent();
            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            InventoryCount.Title = lrm.GetValue("InventoryCount");
            InventoryCount.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            InventoryCount.FontSize = "60";
            // This glyph only renders as an icon because FontFamily above points to the icon font
            // file.
            InventoryCount.Value = "\uf1ec";
        }

        private async Task InventoryCountAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var columns = mainGrid.ColumnDefinitions.Count;
            var rows = mainGrid.RowDefinitions.Count;
            // The grid gets one tile-width per row plus the spacing between rows. For example,
            // width 100, spacing 10 and 3 rows gives 110*3-10 = 320.
            if (columns > 0 && rows > 0)
                mainGrid.HeightRequest =
                    (InventoryCount.Width + mainGrid.RowSpacing) * rows - mainGrid.RowSpacing;
        }

       }
}

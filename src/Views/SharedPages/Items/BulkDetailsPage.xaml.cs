/*
 * Shows one bulk code's details. The page wraps the given BulkCodeDetails in a new
 * BulkDetailsViewModel as its binding context and loads nothing by itself.
 */
using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;
using DorraTra.ViewModels.SharedPages.Items;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.SharedPages.Items
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BulkDetailsPage : ContentPage
    {
        public BulkDetailsPage(BulkCodeDetails bulkCodeDetails)
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            BindingContext = new BulkDetailsViewModel(bulkCodeDetails);
        }
    }
}

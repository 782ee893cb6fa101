/*
 * Shows an item's inventory through a view model supplied by the caller. Only on the first
 * appearance does it run the view model's search. If the search throws, the page shows a server
 * error and pops itself, so the user is back on the previous page.
 */
using System;
using DorraTra.ViewModels.SharedPages.Items;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.SharedPages.Items
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemInventoryListPage : ContentPage
    {
        readonly ItemInventoryListViewModel vm;
        readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        bool firstShow = true;

        public ItemInventoryListPage(ItemInventoryListViewModel vm)
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            this.vm = vm;
            BindingContext = vm;

            Appearing += ItemInventoryListPage_Appearing;
        }

        private async void ItemInventoryListPage_Appearing(object sender, EventArgs e)
        {
            if (!firstShow)
                return;
            // Set before the await, so returning to the page does not start a second search.
            firstShow = false;

            try
            {
                await vm.Search();
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ServerError"), lrm.GetValue("Ok"));
                await Navigation.PopAsync();
            }
        }
    }
}

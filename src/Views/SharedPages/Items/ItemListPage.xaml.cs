/*
 * Lists items through a caller-supplied view model and closes after a pick. When the view model
 * holds an item number for a where-used query, the first appearance runs that query; otherwise
 * nothing is loaded when the page appears. A failed query shows a server error and pops the page.
 */
using System;
using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;
using DorraTra.ViewModels.SharedPages.Items;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.SharedPages.Items
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemListPage : ContentPage
    {
        readonly ItemListViewModel vm;
        readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        bool firstShow = true;

        public ItemListPage(ItemListViewModel vm, string title)
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            // A null or empty title keeps the page's existing title.
            if (!string.IsNullOrEmpty(title))
                Title = title;

            this.vm = vm;
            BindingContext = vm;

            vm.ItemSelected += Vm_ItemSelected;
            Appearing += ItemListPage_Appearing;
        }

        private async void ItemListPage_Appearing(object sender, EventArgs e)
        {
            // Where used: search once when the page first shows
            if (!firstShow || vm.ItemNoWhereUsed == null)
                return;
            // Set before the await, so coming back to this page later does not query again.
            firstShow = false;

            try
            {
                await vm.SearchWhereUsed();
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ServerError"), lrm.GetValue("Ok"));
                await Navigation.PopAsync();
            }
        }

        private async void Vm_ItemSelected(Item item)
        {
            // The caller handles the choice; close the list
            vm.ItemSelected -= Vm_ItemSelected;
            // The handler is removed before popping, so a repeated selection cannot pop a second
            // page.
            await Navigation.PopAsync();
        }
    }
}

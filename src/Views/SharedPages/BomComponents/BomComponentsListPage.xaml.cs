/*
 * Shows the components of one production BOM and closes once one is picked. The view model comes
 * from the caller, and the choice is passed on through its ItemSelected event. The search runs
 * only on the first appearance, and a failure shows a server error and pops the page.
 */
using System;
using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;
using DorraTra.ViewModels.SharedPages.BomComponents;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.SharedPages.BomComponents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BomComponentsListPage : ContentPage
    {
        readonly BomComponentListViewModel vm;
        readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        bool firstShow = true;

        public BomComponentsListPage(BomComponentListViewModel vm)
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            // With no BOM number, the default title stays and no search runs when the page
            // appears.
            if (vm.ProductionBomNo != null)
                Title = lrm.GetValue("BOM") + " - " + vm.ProductionBomNo;

            this.vm = vm;
            BindingContext = vm;

            vm.ItemSelected += Vm_ItemSelected;
            Appearing += BomComponentsListPage_Appearing;
        }

        private async void BomComponentsListPage_Appearing(object sender, EventArgs e)
        {
            // Search the BOM's components once when the page first shows
            if (!firstShow || vm.ProductionBomNo == null)
                return;
            // Cleared before the await, so coming back to this page later does not search again.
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

        private async void Vm_ItemSelected(Production_BOM_Line component)
        {
            // The caller handles the choice; close the list
            vm.ItemSelected -= Vm_ItemSelected;
            // The handler is removed before popping, so a second selection raised during the pop
            // does not pop another page.
            await Navigation.PopAsync();
        }
    }
}

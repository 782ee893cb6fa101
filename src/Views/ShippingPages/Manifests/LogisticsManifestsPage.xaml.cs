/*
 * Shows the shipment manifests for the logged-in company and opens the related pages from them.
 * The constructor binds a new view model. Each time the page appears it subscribes to the view
 * model's select and edit events and reloads the manifests, and each time it disappears it
 * unsubscribes. Selecting, editing or adding a manifest pushes the matching page. A failed load
 * shows an alert and leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorraTra.ViewModels.ShippingPages.Manifests;
using Xamarin.CommunityToolkit.Helpers;
using System.Threading.Tasks;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.Models.Authenticate;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogisticsManifestsPage : ContentPage
    {
        private readonly LogisticsManifestsViewModel vm;
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        private bool firstShow = true;
        /// <summary>
        /// Runs before the constructor body, so the application properties must already hold a
        /// Response under this key when the page is created.
        /// </summary>
        private readonly Response loginResponse = (Response)Application.Current.Properties["loginResponse"];

        public LogisticsManifestsPage()
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            vm = new LogisticsManifestsViewModel();
            BindingContext = vm;

            Appearing += LogisticsManifestsPage_Appearing;
            Disappearing += LogisticsManifestsPage_Disappearing;

        }

        /// <summary>
        /// Lets a caller set the list directly, though the next appearance reloads it through
        /// RefreshData.
        /// </summary>
        public void SetManifests(List<Shipment_Manifest_Header> headers)
        {
            vm.Manifests = headers;
        }

        public void SelectManifest(Shipment_Manifest_Header header)
        {
            // Skip the tap event and initialze selecting the manifest
            Vm_ItemSelected(header);
        }

        /// <summary>
        /// Pushing another page also raises Disappearing, so removing the handlers here and adding
        /// them on Appearing keeps them from being attached twice when the user comes back.
        /// </summary>
        private void LogisticsManifestsPage_Disappearing(object sender, EventArgs e)
        {
            vm.ItemSelected -= Vm_ItemSelected;
            vm.EditItem -= Vm_EditItem;
        }

        private async void LogisticsManifestsPage_Appearing(object sender, EventArgs e)
        {
            vm.ItemSelected += Vm_ItemSelected;
            vm.EditItem += Vm_EditItem;

            if (firstShow)
            {
                firstShow = false;
            }

            // Reloads on every appearance, including each return from a pushed page.
            await RefreshData(loginResponse.Company);
        }


        private async void Vm_EditItem(Shipment_Manifest_Header h)
        {
            this.firstShow = true;
            EditManifestPage page = new EditManifestPage(h);
            await Navigation.PushAsync(page);
            return;
        }

        /// <summary>
        /// IsBusy is cleared in finally, so it resets even when loading fails. On failure the alert
        /// is awaited before the page is popped.
        /// </summary>
        private async Task RefreshData(string company)
        {
            try
            {
                vm.IsBusy = true;
                await vm.LoadManifestsAsync(company);
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadManifests"), lrm.GetValue("Ok"));
                await Navigation.PopAsync();
            }
            finally
            {
                vm.IsBusy = false;
            }
        }


        private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
        {
            await RefreshData(loginResponse.Company);
        }

        private async void Vm_ItemSelected(Shipment_Manifest_Header manifest)
        {
            // Clears the view model's selection before opening the pallets page for the chosen
            // manifest.
            vm.SelectedManifest = null;

            PalletsPage page = new PalletsPage(manifest, null);

            this.firstShow = true;
            await Navigation.PushAsync(page);
        }

        private async void AddToolbarItem_Clicked(object sender, EventArgs e)
        {
            //Get distinct list of customers on pallet headers to remind user if they need another new one with new id, plus any others dependant on that existing id
            List<string> customersList = new List<string>();
            if (vm.Manifests != null && vm.Manifests.Any())
            {
                // For manifests with customers A, B, A this gives [A, B]. With no manifests
                // loaded, an empty list is passed on.
                customersList = vm.Manifests.Select(p => p.CustomerNo).Distinct().ToList();
            }

            NewManifestPage page = new NewManifestPage(customersList);
            this.firstShow = true;
            await Navigation.PushAsync(page);
        }

    }
}

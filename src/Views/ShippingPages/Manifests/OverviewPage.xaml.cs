/*
 * Lists ship-to destinations through the view model and, when one is selected, opens the existing
 * open shipment manifest for that customer and ship-to or creates a new one, then pushes a pallets
 * page for it. Appearing subscribes to the view model's selection event and reloads the ship-tos
 * for the logged-in user's location codes. Disappearing unsubscribes, so selections are handled
 * only while the page is shown. Login details are read from the application properties, so
 * "loginResponse" must be stored there before the page is constructed. When loading fails, the
 * page shows a localized alert and pops itself off the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Helpers;
using DorraTra.ViewModels.ShippingPages.Manifests;
using DorraTra.Models.Data.API.Navision.Views;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OverviewPage : ContentPage
    {
        public delegate void NavigateToManifestHandler(Shipment_Manifest_Header h, List<Shipment_Manifest_Header> headers);
        public event NavigateToManifestHandler NavigateToManifest;

        /// <summary>
        /// Read once when the page is created; the cast throws if the property is missing or holds
        /// another type.
        /// </summary>
        private readonly Models.Authenticate.Response loginResponse = (Models.Authenticate.Response)Application.Current.Properties["loginResponse"];
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        private readonly OverviewViewModel vm;
        private string ManifestId
        {
            get => "SHIP" + DateTime.Now.ToString("yyMMddHHmmss");
        }

        //First launch
        private bool firstShow = true;

        public OverviewPage()
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            
            vm = new OverviewViewModel();
            BindingContext = vm;

            Appearing += OverviewPage_Appearing;
            Disappearing += OverviewPage_Disappearing;
        }

        private void OverviewPage_Disappearing(object sender, EventArgs e)
        {
            vm.ItemSelected -= Vm_ItemSelected;
        }

        private async void OverviewPage_Appearing(object sender, EventArgs e)
        {
            vm.ItemSelected += Vm_ItemSelected;

            if (firstShow)
            {
                firstShow = false;
            }

            // Runs on every appearance, including a return from a pallets page, so the list
            // reflects manifests created or changed there.
            await RefreshData(loginResponse.LocationCodes);
        }

        private async Task RefreshData(List<string> locationCodes)
        {
            try
            {
                vm.IsBusy = true;
                await vm.LoadShipTosAsync(locationCodes);
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadManifests"), lrm.GetValue("Ok"));
                // A failed load leaves nothing usable, so the page removes itself after the alert;
                // the popped page returned by the call is discarded.
                _ = await Navigation.PopAsync();
            }
            finally { vm.IsBusy = false; }
        }

        private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
        {
            await RefreshData(loginResponse.LocationCodes);
        }

        private async void Vm_ItemSelected(View_OrdersByShipToCode view)
        {
            // Clears the selection before any prompt or request, so it is reset whatever happens
            // next.
            vm.SelectedShipTo = null;

            // A null or empty ship-to code stops here with an info alert, and no request is sent.
            if (view.ShipToCode == null || view.ShipToCode.Length == 0)
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("ShipToCodeBlank"), lrm.GetValue("Ok"));
                return;
            }

            try
            {
                vm.IsBusy = true;
                // Fetches all open manifest headers for the company; busy is cleared right after,
                // so it is not shown while the question dialogs are open.
                var openManifestHeaders = await new Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.ByStatus.Open.Request(loginResponse.Company).GetResponseAsync();
                vm.IsBusy = false;

                //If the shipTo already has a manifest, just open to that.
                if (openManifestHeaders.Any(h => h.CustomerNo == view.SellToCustomerNo && h.ShipToCode == view.ShipToCode))
                {
                    // A match needs both the customer number and the ship-to code; answering No
                    // returns without navigating.
                    if (!await DisplayAlert(lrm.GetValue("OpenManifestQuestion"), lrm.GetValue("ManifestAlreadyExistsForShipTo"), lrm.GetValue("Yes"), lrm.GetValue("No"))) return;

                    // If several open manifests match, the first one returned is opened.
                    Shipment_Manifest_Header manifestToNavigateTo = openManifestHeaders.Where(h => h.CustomerNo == view.SellToCustomerNo && h.ShipToCode == view.ShipToCode).First();

                    PalletsPage palletsPage = new PalletsPage(manifestToNavigateTo, null);
                    //First launch
                    firstShow = true;
                    await Navigation.PushAsync(palletsPage);
                    return;
                }

                if (!await DisplayAlert(lrm.GetValue("Create") + "?", lrm.GetValue("CreateManifestConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"))) return;

                string manifestID = "";

                try
                {
                    vm.IsBusy = true;
                    // The next manifest ID comes from the server for this user; on failure the
                    // method returns before anything is created.
                    manifestID = await new GetNextID.Request(loginResponse.Username).GetResponseAsync();
                }
                catch (Exception)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorGettingNextManifestID"), lrm.GetValue("Ok"));
                    return;
                }
                finally { vm.IsBusy = false; }


                // Built from the selected row's customer and ship-to fields, and the company is
                // then set from the login.
                Shipment_Manifest_Header newManifest = new Shipment_Manifest_Header(loginResponse.Username, manifestID, view.SellToCustomerNo, view.SellToCustomerName, "", view.ShipToCode, view.ShipToAddress);

                newManifest.Company = loginResponse.Company;

                try
                {
                    vm.IsBusy = true;
                    // Replaced by the create response, so the pallets page receives the server's
                    // copy rather than the local one.
                    newManifest = await new Create.Request(newManifest).GetResponseAsync();
                }
                catch (Exception)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorCreatingManifest"), lrm.GetValue("Ok"));
                    return;
                }
                finally { vm.IsBusy = false; }

                PalletsPage newPalletsPage = new PalletsPage(newManifest, null);
                //First launch
                firstShow = true;
                await Navigation.PushAsync(newPalletsPage);
            }
            catch (Exception)
            {
                // Catches failures that the inner blocks do not handle, such as fetching open
                // manifests or pushing the pallets page, and leaves this page.
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorLoadingOpenManifests"), lrm.GetValue("Ok"));
                _ = await Navigation.PopAsync();
            }
            finally { vm.IsBusy = false; }
        }
    }
}

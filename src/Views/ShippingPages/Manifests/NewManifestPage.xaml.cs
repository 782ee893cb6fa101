/*
 * Creates a shipment manifest for a customer the user picks, then opens the pallets page for it.
 * Each time the page appears, it fetches the next manifest ID for the logged-in user and then the
 * customer list; if either fails, it alerts and leaves the page. Tapping the continue control
 * checks that a customer is selected, asks for confirmation if that customer already has an open
 * manifest, and then sends a create request. The view model's IsBusy flag is shared by the loading
 * and creating steps, so that taps during either one are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.Models;
using DorraTra.Models.Authenticate;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.ViewModels.ShippingPages.Manifests;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewManifestPage : ContentPage
    {
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        private readonly NewManifestViewModel vm;

        /// <summary>
        /// Holds customer numbers compared against the selected customer's No_; when null, the
        /// existing-manifest confirmation is skipped entirely.
        /// </summary>
        List<string> CustomersWithOpenManifests; //existing manifests at a customer

        public NewManifestPage(List<string> customersWithOpenManifests)
        {
            InitializeComponent();

            CustomersWithOpenManifests = customersWithOpenManifests; //used to check if any open manifests exist before creating new one

            //customisations:
            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            vm = new();
            BindingContext = vm;

            // Appearing fires each time the page becomes visible, including on return from the
            // pushed pallets page, so the ID and customer list are fetched again then.
            this.Appearing += NewManifestPage_Appearing;


            ContinueButton.Title = lrm.GetValue("Create");
            ContinueButton.FontFamily = @"Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            ContinueButton.FontSize = @"18";
            ContinueButton.Value = "\uf061";
            ContinueButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await ContinueAsync(ContinueButton);
                })
            });
        }

        private async void NewManifestPage_Appearing(object sender, EventArgs e)
        {

            //get ID
            try
            {
                vm.IsBusy = true;
                // A missing key or a stored value of another type leads to an exception here or on
                // the next line, which the catch turns into the error alert and a pop.
                var lr = Application.Current.Properties["loginResponse"] as Response;

                await vm.GetNextID(lr.Username);
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorGettingNextManifestID"), lrm.GetValue("Ok"));
                await Navigation.PopAsync();
                // Returning here keeps the customer list from loading for a page that has already
                // been popped.
                return;
            }
            finally
            {
                vm.IsBusy = false;
            }

            //Get Customers
            try
            {
                vm.IsBusy = true;
                await vm.LoadCustomerList();
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorLoadingCustomerList"), lrm.GetValue("Ok"));
                await Navigation.PopAsync();
            }
            finally
            {
                vm.IsBusy = false;
            }

        }


        private async Task ContinueAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            //make sure customer is selected
            if(vm.SelectedCustomer == null)
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("YouMustSelectACustomer"), lrm.GetValue("Ok"));

                return;
            }

            //check if a manifest already exists for the customer, if so, confirm the user wants to continue?
            if (CustomersWithOpenManifests != null)
            {
                // The match is exact string equality on the customer number, so one matching entry
                // is enough to trigger the prompt.
                if (CustomersWithOpenManifests.Any() && CustomersWithOpenManifests.Where(m => m == vm.SelectedCustomer.No_).Any())
                {
                    // The two-button alert resolves to true only for "Yes"; "No" ends the tap
                    // without creating anything.
                    if (!await DisplayAlert(lrm.GetValue("Continue") + "?", lrm.GetValue("ManifestAlreadyExistsForCustomer"), lrm.GetValue("Yes"), lrm.GetValue("No")))
                    {
                        return;
                    }
                }
            }

            //create new manifest then go to pallets page, once: a second tap while it is busy does nothing
            if (vm.IsBusy)
            {
                return;
            }
            // IsBusy is also true while the appearing loads run, so a tap during loading stops
            // here after the customer checks have passed.
            vm.IsBusy = true;

            try
            {
                var lr = Application.Current.Properties["loginResponse"] as Response;
                // A null note is sent as an empty string, and the company comes from the same
                // login response as the username.
                var newManifestResponse = await new Create.Request(new Shipment_Manifest_Header(lr.Username, vm.ManifestId, vm.SelectedCustomer.No_, vm.SelectedCustomer.Name, vm.ManifestNote ?? "") { Company = lr.Company }).GetResponseAsync();

                // This page is handed to the pallets page together with the create response.
                PalletsPage palletsPage = new(newManifestResponse, this);
                await Navigation.PushAsync(palletsPage);
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorCreatingManifest"), lrm.GetValue("Ok"));
            }
            finally
            {
                // Clearing the flag in finally lets the control work again after a failed create
                // or after returning from the pallets page.
                vm.IsBusy = false;
            }

        }

    }
}

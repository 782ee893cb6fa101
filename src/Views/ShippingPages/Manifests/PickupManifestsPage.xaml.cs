/*
 * Shows pickup manifest headers through a view model, loading them for the logged-in user's
 * company each time the page appears and when the toolbar refresh is clicked. While the page is
 * visible it handles the view model's ItemSelected and PickupItem events, and it removes those
 * handlers when the page disappears. Selecting a manifest pushes a PalletsPage for it. Picking one
 * up asks for confirmation, marks the header Closed with the current user and time, sends an
 * update and then a picked-up request, and reloads the list whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.ViewModels.ShippingPages.Manifests;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickupManifestsPage : ContentPage
    {
        /// <summary>
        /// Read once when the page is constructed, so a login response must already be stored under
        /// "loginResponse" in the application properties before the page is created.
        /// </summary>
        readonly Models.Authenticate.Response loginResponse = (Models.Authenticate.Response)Application.Current.Properties["loginResponse"];
        readonly PickupManifestsViewModel vm;
        readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        bool firstShow = true;

        /// <summary>
        /// Display time of the toast shown after a manifest is successfully updated.
        /// </summary>
        readonly TimeSpan snackbarTimespan = TimeSpan.FromMilliseconds(500);

        public PickupManifestsPage()
        {
            InitializeComponent();
            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            this.vm = new PickupManifestsViewModel();
            BindingContext = vm;

            this.Appearing += PickupManifestsPage_Appearing;
            this.Disappearing += PickupManifestsPage_Disappearing;

        }

        public void SetManifests(List<Shipment_Manifest_Header> headers)
        {
            vm.Manifests = headers;
        }

        /// <summary>
        /// Lets callers open a manifest's pallets through the same path used when a list item is
        /// selected.
        /// </summary>
        public void SelectManifest(Shipment_Manifest_Header header)
        {
            Vm_ItemSelected(header);
        }

        private void PickupManifestsPage_Disappearing(object sender, EventArgs e)
        {
            vm.ItemSelected -= Vm_ItemSelected;
            vm.PickupItem -= Vm_PickupItem;
        }

        private async void PickupManifestsPage_Appearing(object sender, EventArgs e)
        {
            // Handlers are added on every appearance and removed on every disappearance, so each
            // event has at most one handler from this page and none while it is hidden.
            vm.ItemSelected += Vm_ItemSelected;
            vm.PickupItem += Vm_PickupItem;
            if (firstShow)
            {

                firstShow = false;
            }
            await RefreshData(loginResponse.Company);
        }

        private async void Vm_PickupItem(Shipment_Manifest_Header h)
        {
            var confirmed = await DisplayAlert(lrm.GetValue("PickupQuestion"), lrm.GetValue("PickupConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            if (confirmed)
            {
                try
                {
                    vm.IsBusy = true;

                    h.ManifestStatus = ManifestStatus.Closed;
                    h.ManifestStatusUsername = loginResponse.Username;
                    h.ManifestStatusDateTime = DateTime.Now;

                    var result = await new Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.Update.Request(h).GetResponseAsync();

                    // A null update response is treated as a failure and leads to the error alert
                    // below.
                    if (result == null)
                        throw new Exception();
                    
                    // The picked-up request is sent only after the update succeeds, and any
                    // exception it throws is swallowed, so the toast still reports success.
                    try
                    {
                        await new Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.PickedUp.Request(h).GetResponseAsync(0);
                    }
                    catch (Exception)
                    {

                    }

                    await this.DisplayToastAsync(new ToastOptions()
                    {
                        CornerRadius = 10,
                        Duration = snackbarTimespan,
                        MessageOptions = new MessageOptions { Message = lrm.GetValue("ManifestUpdated") },
                    });
                }
                catch (Exception)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorClosingManifest"), lrm.GetValue("Ok"));
                }
                finally
                {
                    // Runs after both success and failure, so the list is reloaded once the pickup
                    // attempt ends.
                    await RefreshData(loginResponse.Company);
                    vm.IsBusy = false;
                }

            }
        }

        async Task RefreshData(string company)
        {
            try
            {
                vm.IsBusy = true;

                await vm.LoadManifestsAsync(company);
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadManifests"), lrm.GetValue("Ok"));
                // If loading fails, the page removes itself from the navigation stack after the
                // user dismisses the alert.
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
            vm.SelectedManifest = null;

            var newPage = new PalletsPage(manifest, null);
            firstShow = true;
            await Navigation.PushAsync(newPage);
        }
    }
}

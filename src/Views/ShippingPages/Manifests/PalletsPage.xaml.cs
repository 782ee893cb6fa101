/*
 * Shows the pallets and boxes of one shipment manifest and lets the user add one, open or reopen a
 * pallet, complete the manifest or delete it. The constructor builds a PalletsViewModel from the
 * manifest header and wires up the complete and delete buttons. It adds an add toolbar item only
 * for Open or Rejected manifests. The view model's ItemSelected and ReopenPallet events are
 * handled only while the page is showing. The firstShow flag decides when the list reloads: it
 * loads on the first appearance, and the flag is set again before a PalletLinesPage is pushed, so
 * the list reloads when the user comes back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.CustomControls;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PalletsPage : ContentPage
    {
        /// <summary>
        /// Bound as the BindingContext; it holds the pallet list, the selected pallet, the busy
        /// flag and the manifest header that the handlers below read.
        /// </summary>
        private readonly ViewModels.ShippingPages.Manifests.PalletsViewModel vm;
        readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        /// <summary>
        /// True until the first Appearing is handled. It is set back to true before a lines page is
        /// pushed, and AddToolbarItem_Clicked reads it to tell whether a page was pushed.
        /// </summary>
        bool firstShow = true;
       /// <summary>
       /// Read once when the page is built; the cast throws if the stored value is not an
       /// Authenticate.Response.
       /// </summary>
       readonly Models.Authenticate.Response LoginResponse = (Models.Authenticate.Response)Application.Current.Properties["loginResponse"];
        /// <summary>
        /// Removed from the navigation stack on the first appearance, so going back from this page
        /// skips it.
        /// </summary>
        private ContentPage PageToClose;
        /// <summary>
        /// Each success toast on this page shows for half a second.
        /// </summary>
        readonly TimeSpan snackbarTimespan = TimeSpan.FromMilliseconds(500);

        public PalletsPage(Models.Data.API.TRO.Tables.Shipment_Manifest_Header shipment_Manifest_Header, ContentPage pageToClose = null)
        {
            InitializeComponent();     
            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";          
            PageToClose = pageToClose;
            vm = new ViewModels.ShippingPages.Manifests.PalletsViewModel(shipment_Manifest_Header);
            
            BindingContext = vm;
            Title = shipment_Manifest_Header.DocumentNo;
            // Appearing and Disappearing add and remove the view model event handlers, so each
            // handler stays subscribed at most once.
            Appearing += PalletsPage_Appearing;
            Disappearing += PalletsPage_Disappearing;

            CompleteButton.Title = lrm.GetValue("CompleteManifest");
            CompleteButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            CompleteButton.FontSize = "18";
            CompleteButton.Value = "\uf46c";
            CompleteButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await CompleteManifestAsync(CompleteButton);
                })
            });
            DeleteButton.Title = lrm.GetValue("DeleteManifest");
            DeleteButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            DeleteButton.FontSize = "18";
            DeleteButton.Value = "\uf2ed";
            DeleteButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await DeleteManifestAsync(DeleteButton);
                })
            });

            // Only show the create button if this manifest is Open or Rejected.
            if(shipment_Manifest_Header.ManifestStatus == Models.Data.API.TRO.Tables.ManifestStatus.Open || shipment_Manifest_Header.ManifestStatus == Models.Data.API.TRO.Tables.ManifestStatus.Rejected)
            {
                var addToolbarItem = new AddToolbarItem();
                addToolbarItem.Clicked += AddToolbarItem_Clicked;

                ToolbarItems.Add(addToolbarItem);
            }
        }

        /// <summary>
        /// Runs after a Yes answer only. It sets the pallet to Open, stamped with the current time
        /// and user, then sends the update. A null reply shows an error but still reloads the list.
        /// </summary>
        private async void Vm_ReopenPallet(Models.Data.API.TRO.Tables.Shipment_Pallet_Header h)
        {
            try
            {

                var response = await DisplayAlert(lrm.GetValue("ReopenQuestion"), lrm.GetValue("ReopenConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
                if(response)
                {
                    // The header object is changed before the request, so the local copy shows
                    // Open even if the server does not accept it.
                    h.PalletStatus = Models.Data.API.TRO.Tables.PalletStatus.Open;
                    h.PalletStatusDateTime = DateTime.Now;
                    h.PalletStatusUsername = LoginResponse.Username;

                    var updatedPallet = await new Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Update.Request(h).GetResponseAsync();

                    if (updatedPallet == null)
                        await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorReopeningPallet"), lrm.GetValue("Ok"));

                    await RefreshData();
                }
            }
            catch (Exception)
            {
                // On an exception the local status is forced to Closed, whatever it was before,
                // and the list is not reloaded.
                h.PalletStatus = Models.Data.API.TRO.Tables.PalletStatus.Closed;
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorReopeningPallet"), lrm.GetValue("Ok"));
            }
        }

        /// <summary>
        /// Completion needs at least one pallet, every pallet closed and a Yes answer. The manifest
        /// is then closed on the server, a toast is shown and the page is popped. On failure the
        /// user stays on this page.
        /// </summary>
        private async Task CompleteManifestAsync(ContentView contentView)
        {
           await Helper.VibrateButtonClick(contentView);

            if (vm.Pallets is null || !vm.Pallets.Any())
            {
                await DisplayAlert(lrm.GetValue("CannotCompleteManifest"), lrm.GetValue("MustHavePallet"), lrm.GetValue("Ok"));
                return;
            }

            // For example, with three pallets where one is still Open, the alert is shown and no
            // request is sent.
            if (vm.Pallets.Where(p => p.PalletStatus != Models.Data.API.TRO.Tables.PalletStatus.Closed).Any())
            {
                await DisplayAlert(lrm.GetValue("CannotCompleteManifest"), lrm.GetValue("PalletsMustBeClosed"), lrm.GetValue("Ok"));
                return;
            }

            var response = await DisplayAlert(lrm.GetValue("CompleteQuestion"), lrm.GetValue("CompleteManifestConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));

            if (!response)
                return;

            try
            {
                vm.IsBusy = true;
                var createRequest = new Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.CreateInNavAndClose.Request(vm.Shipment_Manifest_Header.DocumentNo,LoginResponse.Username);
                // The 60000 argument is passed to GetResponseAsync as its wait limit for this
                // request.
                var success = await createRequest.GetResponseAsync(60000);

                // A false result is turned into an exception, so it gets the same error alert as a
                // failed call.
                if (!success)
                    throw new Exception();

                var options = new ToastOptions
                {
                    CornerRadius = new Thickness(10),
                    Duration = snackbarTimespan,
                    MessageOptions = new MessageOptions { Message = lrm.GetValue("Success") + "!" }
                };
                await BottomBar.DisplayToastAsync(options);
            }
            catch(Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorCreatingPackingListInNav"), lrm.GetValue("Ok"));
                return;
            }
            finally
            {
                // This also runs on the catch path's return, so the busy flag is cleared on
                // failure too.
                vm.IsBusy = false;
            }
                // Reached only on success, because the catch block returns first.
                await Navigation.PopAsync();
        }

        private async Task DeleteManifestAsync(ContentView contentView)
        {
           await Helper.VibrateButtonClick(contentView);

            // A null pallet list counts as empty, so deletion is allowed then; any pallet at all
            // blocks it.
            if (vm.Pallets is not null && vm.Pallets.Any())
            {
                await DisplayAlert(lrm.GetValue("CannotDeleteManifest"), lrm.GetValue("ManifestMustBeEmpty"), lrm.GetValue("Ok"));
                return;
            }

            var response = await DisplayAlert(lrm.GetValue("DeleteQuestion"), lrm.GetValue("DeleteManifestConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));

            if (!response)
                return;

            try
            {
                // A false result is treated like an exception below, and the page stays open.
                var success = await new Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.Delete.Request( vm.Shipment_Manifest_Header).GetResponseAsync();

                if (!success)
                    throw new Exception();
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorDeletingManifest"), lrm.GetValue("Ok"));
                return;
            }

            await Navigation.PopAsync();
        }

        private void PalletsPage_Disappearing(object sender, EventArgs e)
        {
            // Detaching here means pallet events raised while a lines page is on top do not reach
            // this page.
            vm.ItemSelected -= Vm_ItemSelected;
            vm.ReopenPallet -= Vm_ReopenPallet;
        }

        private async void PalletsPage_Appearing(object sender, EventArgs e)
        {
            vm.ItemSelected += Vm_ItemSelected;
            vm.ReopenPallet += Vm_ReopenPallet;

            if (firstShow)
            {
                firstShow = false;

                // The page is removed only once, on the first appearance, and the reference is
                // cleared.
                if (PageToClose is not null)
                {
                    Navigation.RemovePage(PageToClose);
                    PageToClose = null;
                }

                await RefreshData();
            }
        }

        private async void Vm_ReprintPallet(Models.Data.API.TRO.Tables.Shipment_Pallet_Header h)
        {
            try
            {
                await DisplayAlert(lrm.GetValue("Reprint") + "?", lrm.GetValue("ReprintPalletManifestConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Wraps the load in the busy flag. If the load fails, the user is told and this page is
        /// popped, so a failure on the first appearance leaves the page at once.
        /// </summary>
        private async Task RefreshData()
        {

            try
            {
                vm.IsBusy = true;
                await vm.LoadPalletsAsync();            
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadPallets"), lrm.GetValue("Ok"));
                await Navigation.PopAsync();
                return;
            }
            finally
            {
                vm.IsBusy = false;
            }          
        }

        private async Task CreateNewPallet()
        {

            try
            {
                    // Cancel is passed as the cancel button and there is no destroy button, so the
                    // answer is Cancel, null when dismissed, or one of the two types.
                    var displayResponse = await DisplayActionSheet(lrm.GetValue("ChooseType"), lrm.GetValue("Cancel"), null, new string[] {lrm.GetValue("Pallet"), lrm.GetValue("Box")});
                    // Pallet is the default for any answer that matches neither label.
                    Models.Data.API.TRO.Tables.HeaderType headerType = Models.Data.API.TRO.Tables.HeaderType.Pallet;
                
                    // Cancel and dismissal both return before the busy flag is set or any request
                    // is sent.
                    if( displayResponse != null && displayResponse != lrm.GetValue("Cancel"))
                    {
                        if (displayResponse == lrm.GetValue("Pallet"))
                        {
                            headerType = Models.Data.API.TRO.Tables.HeaderType.Pallet;
                        }
                        else if (displayResponse == lrm.GetValue("Box"))
                        {
                            headerType = Models.Data.API.TRO.Tables.HeaderType.Box;
                        }
                    }
                    else
                        return;

                    vm.IsBusy = true;

                    // The new header carries the user, the manifest document number, the chosen
                    // type and the user's company.
                    var currentPalletHeader = new Models.Data.API.TRO.Tables.Shipment_Pallet_Header(LoginResponse.Username, vm.Shipment_Manifest_Header.DocumentNo, headerType)
                    { Company = LoginResponse.Company };

                    
                    var response = await new Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Create.Request(currentPalletHeader).GetResponseAsync();
                    
                    if (response != null)
                    {
                        string displayMessage = "";
                        if (headerType == Models.Data.API.TRO.Tables.HeaderType.Pallet)
                        {
                            displayMessage = lrm.GetValue("PalletCreated");
                        }
                        else if (headerType == Models.Data.API.TRO.Tables.HeaderType.Box)
                        {
                            displayMessage = lrm.GetValue("BoxCreated");
                        }
                        // The busy flag is cleared before the toast and navigation; the finally
                        // block clears it again.
                        vm.IsBusy = false;
                        var options = new ToastOptions
                        {
                            CornerRadius = new Thickness(10),
                            Duration = snackbarTimespan,
                            MessageOptions = new MessageOptions { Message = displayMessage }
                        };
                        await BottomBar.DisplayToastAsync(options);
                        var newPage = new PalletLinesPage(response, vm.Shipment_Manifest_Header, null);
                        // Marks that a lines page was pushed: this page reloads when it shows
                        // again, and AddToolbarItem_Clicked skips its own refresh.
                        firstShow = true;
                        await Navigation.PushAsync(newPage);
                        return;
                    }
                    else
                        throw new Exception();
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorCreatingPallet"), lrm.GetValue("Ok"));
            }
            finally
            {
                vm.IsBusy = false;
            }
        }

        private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
        {
            await RefreshData();
        }

        private async void Vm_ItemSelected(Models.Data.API.TRO.Tables.Shipment_Pallet_Header pallet)
        {
            // The view model selection is cleared before the lines page for the chosen pallet
            // opens.
            vm.SelectedPallet = null;
            var newPage = new PalletLinesPage( pallet, vm.Shipment_Manifest_Header, null);
            // Set so the pallet list reloads when the user returns from the lines page.
            firstShow = true;
            await Navigation.PushAsync(newPage);
        }

        private async void AddToolbarItem_Clicked(object sender, EventArgs e)
        {
            // CreateNewPallet sets firstShow only when it pushes a lines page. After a cancel or a
            // failure the flag is still false from the first appearance, so the list is reloaded
            // here.
            await CreateNewPallet();
            if (!firstShow) // else a new lines page opened, and this page refreshes when it shows again
                await RefreshData();
        }
    }
}

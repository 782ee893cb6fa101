/*
 * Shows the lines of one shipment pallet or box and lets the user complete, reprint or delete that
 * header, remove single lines and open a page for adding items. The constructor builds the view
 * model from the header, sets button captions by HeaderType and wires each button tap to an async
 * handler. Completing pushes one CompletePalletPage that is created up front. Its completion event
 * writes the entered values into the shared header, marks it closed, saves it through the update
 * endpoint, then asks for a printer and prints before popping this page. Appearing subscribes to
 * view-model events and reloads the lines, and Disappearing unsubscribes.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.Models.Authenticate;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.ViewModels.ShippingPages.Manifests;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PalletLinesPage : ContentPage
    {
        /// <summary>
        /// Bound as BindingContext; it holds the loaded lines and the busy flag, and raises the
        /// DeleteLine and ItemSelected events this page handles.
        /// </summary>
        private readonly PalletLinesViewModel vm;
        /// <summary>
        /// Stays true until the first Appearing. Appearing fires again each time a pushed page is
        /// popped, so this flag limits the PageToClose removal to one time.
        /// </summary>
        private bool firstShow = true;
        /// <summary>
        /// Optional page that is removed from the navigation stack on first appearance, so going
        /// back from here skips it.
        /// </summary>
        private readonly ContentPage PageToClose;
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        /// <summary>
        /// The header object passed in; the completion handler changes its fields in place before
        /// sending it to the update endpoint.
        /// </summary>
        private readonly Shipment_Pallet_Header Shipment_Pallet_Header;
        private readonly Shipment_Manifest_Header Shipment_Manifest_Header;
        /// <summary>
        /// Read once when the page is constructed, so "loginResponse" must already be stored in
        /// Application.Current.Properties as a Response, or construction throws.
        /// </summary>
        private readonly Response LoginResponse = (Response)Application.Current.Properties["loginResponse"];
        /// <summary>
        /// Created once per page, so every tap on Complete pushes this same instance, and its
        /// completion event is subscribed only here.
        /// </summary>
        private readonly CompletePalletPage CompletePalletPage;
        /// <summary>
        /// Display time of the reprint-success toast, 2000 ms.
        /// </summary>
        readonly TimeSpan snackbarTimespan = TimeSpan.FromMilliseconds(2000);

        public PalletLinesPage(
            Shipment_Pallet_Header shipment_Pallet_Header,
            Shipment_Manifest_Header shipment_Manifest_Header,
            ContentPage pageToClose = null)
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            Shipment_Pallet_Header = shipment_Pallet_Header;
            PageToClose = pageToClose;
            Shipment_Manifest_Header = shipment_Manifest_Header;
            // The view model gets the same header reference that is stored in the field above.
            vm = new PalletLinesViewModel(shipment_Pallet_Header);
            BindingContext = vm;
            Title = shipment_Pallet_Header.DocumentNo;
            // These handlers attach and detach the view-model event subscriptions each time the
            // page is shown or hidden.
            Appearing += PalletLinesPage_Appearing;
            Disappearing += PalletLinesPage_Disappearing;

            // The completion page gets the header type, and its result comes back through
            // CompletePalletCompleted rather than a return value.
            CompletePalletPage = new CompletePalletPage(Shipment_Pallet_Header.HeaderType);
            CompletePalletPage.CompletePalletCompleted += CompletePalletPage_CompletePalletCompleted;

            // Header types other than Pallet and Box fall through to the generic "Complete"
            // caption; the Delete caption below follows the same rule.
            if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
            {
                CompleteButton.Title = lrm.GetValue("CompletePallet");
            }
            else if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
            {
                CompleteButton.Title = lrm.GetValue("CompleteBox");
            }
            else
            {
                CompleteButton.Title = lrm.GetValue("Complete");
            }
            CompleteButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            CompleteButton.FontSize = "18";
            CompleteButton.Value = "\uF46C";
            CompleteButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await CompletePalletAsync(CompleteButton))
            });

            ReprintButton.Title = lrm.GetValue("Reprint");
            ReprintButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            ReprintButton.FontSize = "18";
            ReprintButton.Value = "\uF02F";
            ReprintButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await ReprintPalletAsync(ReprintButton))
            });

            if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
            {
                DeleteButton.Title = lrm.GetValue("DeletePallet");
            }
            else if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
            {
                DeleteButton.Title = lrm.GetValue("DeleteBox");
            }
            else
            {
                DeleteButton.Title = lrm.GetValue("Delete");
            }
            DeleteButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            DeleteButton.FontSize = "18";
            DeleteButton.Value = "\uF2ED"; // Trash Alt
            DeleteButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await DeletePalletAsync(DeleteButton))
            });

            // Only Pallet and Box set the empty-list text here; for any other type the label keeps
            // whatever text the XAML gives it.
            if (shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
            {
                NoItemsMessageLabel.Text = lrm.GetValue("NoPalletLines");
            }
            else if (shipment_Pallet_Header.HeaderType == HeaderType.Box)
            {
                NoItemsMessageLabel.Text = lrm.GetValue("NoBoxLines");
            }

            // Check to ensure tools are editable
            if (Shipment_Pallet_Header.PalletStatus == PalletStatus.Open)
            {
                // The status is checked once, at construction, so the Add item appears only on
                // pages opened for an open header.
                var addToolbarItem = new AddToolbarItem();
                addToolbarItem.Clicked += AddToolbarItem_Clicked;
                ToolbarItems.Add(addToolbarItem);
            }
        }

        /// <summary>
        /// Runs after the user confirms on CompletePalletPage. It updates and closes the header,
        /// saves it, then prints the manifest. Failing the save keeps this page open. Once the save
        /// succeeds, every later exit, whether printing fails or is cancelled, pops this page.
        /// </summary>
        private async void CompletePalletPage_CompletePalletCompleted(CompletePalletResult r)
        {
            vm.IsBusy = true;

            // Update Values in Shipment_Pallet_Header
            Shipment_Pallet_Header.Height = r.HeightInCm;
            Shipment_Pallet_Header.Length = r.LengthInCm;
            Shipment_Pallet_Header.Width = r.WidthInCm;
            Shipment_Pallet_Header.GrossWeight = r.GrossWeightInKg;
            Shipment_Pallet_Header.NetWeight = r.NetWeightInKg;
            Shipment_Pallet_Header.PalletType = r.PalletType;

            // Close
            Shipment_Pallet_Header.PalletStatus = PalletStatus.Closed;
            // The status timestamp uses the device's local time, and the status username comes
            // from the stored login.
            Shipment_Pallet_Header.PalletStatusDateTime = DateTime.Now;
            Shipment_Pallet_Header.PalletStatusUsername = LoginResponse.Username;

            try
            {
                // A null response is turned into an exception so it takes the same failure path as
                // a thrown error.
                var updatedPallet = await new Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Update.Request(Shipment_Pallet_Header).GetResponseAsync();

                if (updatedPallet is null)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // Only Pallet and Box types get an alert. The status goes back to Open, while the
                // dimensions and weights written above stay on the object.
                if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("FailedToUpdatePallet"), lrm.GetValue("Ok"));
                }
                if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("FailedToUpdateBox"), lrm.GetValue("Ok"));
                }
                Shipment_Pallet_Header.PalletStatus = PalletStatus.Open;
                vm.IsBusy = false;
                return;
            }

            // Print

            // Get printers
            List<Printer> printers = new List<Printer>();
            // At this point the closed header is already saved, so a printing failure cannot undo
            // it; the user is told and the page pops.
            try
            {
                printers = await new Models.Data.API.TRO.Endpoints.Printer.GetActive.Request().GetResponseAsync();

            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("FailedToGetListOfPrinters"), lrm.GetValue("Ok"));
                vm.IsBusy = false;
                await Navigation.PopAsync();
                return;
            }

            // The Any check also covers a non-empty list in which no printer allows pallet
            // reports, which would otherwise leave an empty action sheet.
            if (printers == null || printers.Count == 0 || !printers.Any(p => p.Allow_PalletReport) )
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("NoAvailablePrinters"), lrm.GetValue("Ok"));
                vm.IsBusy = false;
                await Navigation.PopAsync();
                return;
            }

            // Default printers come first, then names in order. For example, A (not default), B
            // (default) and C (not default) are listed as B, A, C.
            var printerNames = printers
                .Where(p => p.Allow_PalletReport)
                .OrderByDescending(p => p.Default_PalletReport)
                .ThenBy(p => p.PrinterName)
                .ThenBy(p => p.PrinterName)
                .Select(p => p.PrinterName)
                .ToArray();

            // The action sheet returns the cancel text when Cancel is tapped and null when it is
            // dismissed, so both count as cancelling.
            var printerName = await DisplayActionSheet(lrm.GetValue("ChoosePrinter"), lrm.GetValue("Cancel"), null, printerNames);

            if (printerName == null || printerName == lrm.GetValue("Cancel"))
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("UserCancelledPrinting"), lrm.GetValue("Ok"));
                vm.IsBusy = false;
                await Navigation.PopAsync();
                return;
            }

            // The print request sends the header, the login username in upper case and the chosen
            // printer name; a false result is thrown so the catch shows the print error.
            try
            {
                // Print Pallet Manifest
                if (!await new Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Print.Request(Shipment_Pallet_Header, LoginResponse.Username.ToUpper(), printerName).GetResponseAsync())
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorPrintingPalletManifest"), lrm.GetValue("Ok"));
                vm.IsBusy = false;
                await Navigation.PopAsync();
                return;
            }

            // Close
            vm.IsBusy = false;
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The vibration is awaited before navigation. The actual completion work happens in
        /// CompletePalletPage_CompletePalletCompleted, once the pushed page raises its event.
        /// </summary>
        private async Task CompletePalletAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            await Navigation.PushAsync(CompletePalletPage);
        }

        /// <summary>
        /// Repeats the printer lookup and print steps of the completion flow without changing or
        /// saving the header. Success shows a toast instead of leaving the page. A failed printer
        /// fetch or a cancelled choice keeps the page open, but an empty or unusable printer list
        /// pops it.
        /// </summary>
        private async Task ReprintPalletAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            try
            {
                vm.IsBusy = true;

                // Print
                // Get printers
                List<Printer> printers = new List<Printer>();
                try
                {
                    printers = await new Models.Data.API.TRO.Endpoints.Printer.GetActive.Request().GetResponseAsync();

                }
                catch (Exception)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("FailedToGetListOfPrinters"), lrm.GetValue("Ok"));
                    vm.IsBusy = false;
                    return;
                }

                if (printers == null || printers.Count == 0 || !printers.Any(p => p.Allow_PalletReport))
                {
                    await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("NoAvailablePrinters"), lrm.GetValue("Ok"));
                    vm.IsBusy = false;
                    await Navigation.PopAsync();
                    return;
                }

                var printerNames = printers
                    .Where(p => p.Allow_PalletReport)
                    .OrderByDescending(p => p.Default_PalletReport)
                    .ThenBy(p => p.PrinterName)
                    .ThenBy(p => p.PrinterName)
                    .Select(p => p.PrinterName)
                    .ToArray();

                var printerName = await DisplayActionSheet(lrm.GetValue("ChoosePrinter"), lrm.GetValue("Cancel"), null, printerNames);

                if (printerName == null || printerName == lrm.GetValue("Cancel"))
                {
                    await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("UserCancelledPrinting"), lrm.GetValue("Ok"));
                    vm.IsBusy = false;
                    return;
                }

                try
                {
                    // Print Pallet Manifest
                    if (!await new Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Print.Request(Shipment_Pallet_Header, LoginResponse.Username.ToUpper(), printerName).GetResponseAsync())
                    {
                        throw new Exception();
                    }

                    MessageOptions messageOptions = new MessageOptions
                    {
                        Message = lrm.GetValue("ReprintSuccessful")
                    };
                    ToastOptions options = new ToastOptions
                    {
                        MessageOptions = messageOptions,
                        CornerRadius = 10,
                        Duration = snackbarTimespan
                    };
                    // The busy flag is cleared before the toast is awaited, so the busy state is
                    // not shown for the two seconds of the toast.
                    vm.IsBusy = false;
                    await ReadOnlyBottomBar.DisplayToastAsync(options);
                    return;
                }
                catch (Exception)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorPrintingPalletManifest"), lrm.GetValue("Ok"));
                    vm.IsBusy = false;
                    return;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clears the busy flag on every path out of the method, including the early
                // returns inside the try.
                vm.IsBusy = false;
            }
        }

        /// <summary>
        /// Asks for confirmation, refuses when lines remain, then deletes the header on the server
        /// and pops the page only if that succeeds.
        /// </summary>
        private async Task DeletePalletAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);
            var confirmed = false;

            if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
            {
                confirmed = await DisplayAlert(lrm.GetValue("DeleteQuestion"), lrm.GetValue("DeletePalletConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }
            else if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
            {
                confirmed = await DisplayAlert(lrm.GetValue("DeleteQuestion"), lrm.GetValue("DeleteBoxConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }
            else
            {
                confirmed = await DisplayAlert(lrm.GetValue("Confirm"), lrm.GetValue("DeleteQuestion"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }

            if (!confirmed)
            {
                return;
            }

            // The check uses the lines from the last RefreshData, not a fresh server query. For
            // types other than Pallet and Box it still returns, just without a message.
            if (vm.PalletLines != null && vm.PalletLines.Any())
            {
                if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
                {
                    await DisplayAlert(lrm.GetValue("CannotDeletePallet"), lrm.GetValue("PalletMustBeEmpty"), lrm.GetValue("Ok"));
                }
                else if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
                {
                    await DisplayAlert(lrm.GetValue("CannotDeleteBox"), lrm.GetValue("BoxMustBeEmpty"), lrm.GetValue("Ok"));
                }
                return;
            }

            try
            {
                // This request is built from the view model's header rather than the page field; a
                // false response is thrown so it reaches the error alert.
                var deleteRequest = new Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Delete.Request(vm.Shipment_Pallet_Header);
                var response = await deleteRequest.GetResponseAsync();
                if (!response)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorDeletingPallet"), lrm.GetValue("Ok"));
                }
                else if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorDeletingBox"), lrm.GetValue("Ok"));
                }
                return;
            }

            // Reached only after a successful delete, since every failure path returns first.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Pairs with the subscriptions in Appearing, so each visible period adds exactly one
        /// handler per event and repeated appearances do not stack handlers.
        /// </summary>
        private void PalletLinesPage_Disappearing(object sender, EventArgs e)
        {
            vm.DeleteLine -= Vm_DeleteLine;
            vm.ItemSelected -= Vm_ItemSelected;
        }

        /// <summary>
        /// On the first show it removes PageToClose. Every appearance reloads the lines, so
        /// returning from AddItemsPage shows the items just added.
        /// </summary>
        private async void PalletLinesPage_Appearing(object sender, EventArgs e)
        {
            vm.DeleteLine += Vm_DeleteLine;
            vm.ItemSelected += Vm_ItemSelected;

            if (firstShow)
            {
                firstShow = false;

                if (PageToClose != null)
                {
                    Navigation.RemovePage(PageToClose);
                }
            }

            await RefreshData();
        }

        /// <summary>
        /// Raised by the view model for one line. After confirmation it deletes the line on the
        /// server, and a thrown exception leaves response false, so both errors and false results
        /// show the same alert.
        /// </summary>
        private async void Vm_DeleteLine(Shipment_Pallet_Line line)
        {
            var confirmed = await DisplayAlert(lrm.GetValue("Remove") + "?", lrm.GetValue("DeletePalletLineConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            if (confirmed)
            {
                Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Delete.Request shipmentPalletLineDeleteRequest = new Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Delete.Request(line);
                var response = false;
                try
                {
                    response = await shipmentPalletLineDeleteRequest.GetResponseAsync();
                }
                catch (Exception) { }
                if (!response)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorDeletingLine"), lrm.GetValue("Ok"));
                }
                // The list is reloaded whether or not the delete worked, so the screen matches the
                // server's current lines.
                await RefreshData();
            }
        }

        /// <summary>
        /// Shared reload used by Appearing, the refresh toolbar item and line deletion. If loading
        /// throws, Pallet and Box get a type-specific alert, and the page pops for every type.
        /// </summary>
        private async Task RefreshData()
        {
            try
            {
                vm.IsBusy = true;
                await vm.LoadPalletLinesAsync();
            }
            catch (Exception)
            {
                if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadPalletContents"), lrm.GetValue("Ok"));
                }
                if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadBoxContents"), lrm.GetValue("Ok"));
                }

                await Navigation.PopAsync();
            }
            finally
            {
                // The busy flag is cleared after both success and failure, including after the
                // pop.
                vm.IsBusy = false;
            }
        }

        private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
        {
            await RefreshData();
        }

        /// <summary>
        /// Resets the view model's selected line right away, so selecting a line leaves nothing
        /// selected.
        /// </summary>
        private async void Vm_ItemSelected(Shipment_Pallet_Line line)
        {
            vm.SelectedPalletLine = null;
        }

        /// <summary>
        /// Both headers are passed to AddItemsPage; when it is popped, Appearing on this page
        /// reloads the lines.
        /// </summary>
        private async void AddToolbarItem_Clicked(object sender, EventArgs e)
        {
            var addItemsPage = new AddItemsPage(Shipment_Manifest_Header, Shipment_Pallet_Header);
            await Navigation.PushAsync(addItemsPage);
        }
    }
}

/*
 * Shows the lines of one shipment pallet or box header and lets the user delete single lines,
 * delete the whole header, confirm completion, or search items for the manifest's customer. The
 * constructor builds the view model and wires the two icon buttons. Each Appearing subscribes to
 * the view model's events, removes the page given as pageToClose on the first showing only,
 * reloads the lines and resets the search entry; Disappearing undoes the subscriptions.
 * RefreshData is the shared load path used on appearing, after a line delete and from the refresh
 * toolbar item, and it closes the page when loading fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.ViewModels.ShippingPages.Manifests;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Query;
using DorraTra.Models.Authenticate;
using DorraTra.Models.Data.API.TRO.Tables;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PalletLinesPageOld : ContentPage
    {

        private readonly PalletLinesViewModel vm;
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;

        /// <summary>
        /// The cast runs when the page is constructed, so the "loginResponse" entry must already be
        /// in Application.Current.Properties; a missing key or another type throws from the
        /// constructor.
        /// </summary>
        private readonly Response LoginResponse = (Response)Application.Current.Properties["loginResponse"];

        /// <summary>
        /// Page removed from the navigation stack the first time this page appears, so going back
        /// skips it; null means nothing is removed.
        /// </summary>
        private readonly ContentPage PageToClose;

        /// <summary>
        /// Appearing fires again whenever a pushed page such as the search results is popped, so
        /// this flag keeps the page removal to the first showing.
        /// </summary>
        private bool firstShow = true;

        private readonly TimeSpan snackbarTimespan = TimeSpan.FromMilliseconds(500);

        private readonly Shipment_Pallet_Header Shipment_Pallet_Header;
        private readonly Shipment_Manifest_Header Shipment_Manifest_Header;

        public PalletLinesPageOld(Shipment_Pallet_Header shipment_Pallet_Header, Shipment_Manifest_Header shipment_Manifest_Header, ContentPage pageToClose = null)
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            Shipment_Pallet_Header = shipment_Pallet_Header;
            PageToClose = pageToClose;
            Shipment_Manifest_Header = shipment_Manifest_Header;

            // The view model owns the loaded lines and the busy flag, and DeletePalletAsync sends
            // the view model's header rather than the field.
            vm = new PalletLinesViewModel(shipment_Pallet_Header);
            BindingContext = vm;

            Title = shipment_Pallet_Header.DocumentNo;

            Appearing += PalletLinesPageOld_Appearing;
            Disappearing += PalletLinesPageOld_Disappearing;

            CompleteButton.Title = lrm.GetValue("Complete");
            // The button shows a single glyph from this embedded font, taken from Value, as its
            // icon.
            CompleteButton.FontFamily = @"Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            CompleteButton.FontSize = "18";
            CompleteButton.Value = "\uf46c";
            // A tap gesture drives the button, and the command awaits the whole confirm-and-act
            // flow.
            CompleteButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await CompletePalletAsync(CompleteButton))
            });

            DeleteButton.Title = lrm.GetValue("Delete");
            DeleteButton.FontFamily = @"Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            DeleteButton.FontSize = "18";
            DeleteButton.Value = "\uf2ed";
            DeleteButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await DeletePalletAsync(DeleteButton))
            });

            // Header types other than Pallet or Box keep whatever empty-list text the XAML sets.
            if (shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
            {
                NoItemsMessageLabel.Text = lrm.GetValue("NoPalletLines");
            }
            else if (shipment_Pallet_Header.HeaderType == HeaderType.Box)
            {
                NoItemsMessageLabel.Text = lrm.GetValue("NoBoxLines");
            }
        }

        private async Task CompletePalletAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            bool UserAcceptDialog = false;

            // Pallet and Box get their own confirmation text; any other header type falls back to
            // a generic question.
            if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
            {
                UserAcceptDialog = await DisplayAlert(lrm.GetValue("CompleteQuestion"), lrm.GetValue("CompletePalletConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }
            else if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
            {
                UserAcceptDialog = await DisplayAlert(lrm.GetValue("CompleteQuestion"), lrm.GetValue("CompleteBoxConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }
            else
            {
                UserAcceptDialog = await DisplayAlert(lrm.GetValue("Confirm"), lrm.GetValue("CompleteQuestion"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }

            if (!UserAcceptDialog)
                return;

            // Completing makes no server call here; after the user confirms, the page is just
            // popped.
            await Navigation.PopAsync();
        }

        private async Task DeletePalletAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            bool UserAcceptDialog = false;

            if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
            {
                UserAcceptDialog = await DisplayAlert(lrm.GetValue("DeleteQuestion"), lrm.GetValue("DeletePalletConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }
            else if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
            {
                UserAcceptDialog = await DisplayAlert(lrm.GetValue("DeleteQuestion"), lrm.GetValue("DeleteBoxConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }
            else
            {
                UserAcceptDialog = await DisplayAlert(lrm.GetValue("Confirm"), lrm.GetValue("DeleteQuestion"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }

            if (!UserAcceptDialog)
                return;

            // The emptiness check runs after the user has confirmed, and a header that still has
            // lines is never deleted. For header types other than Pallet or Box the method returns
            // without any message.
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
                bool success = await new Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Delete
                                    .Request(vm.Shipment_Pallet_Header)
                                    .GetResponseAsync();

                // A false response is turned into an exception so that one catch handles both a
                // failed call and a thrown error. The page then stays open and shows a Pallet or
                // Box message.
                if (!success)
                    throw new Exception();
            }
            catch (Exception ex)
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

            // The page is popped only after the server reports a successful delete.
            await Navigation.PopAsync();
        }

        private void PalletLinesPageOld_Disappearing(object sender, EventArgs e)
        {
            // Handlers are removed while the page is hidden so it does not react to view model
            // events then, and so the next Appearing does not attach them twice.
            vm.DeleteLine -= Vm_DeleteLine;
            vm.ItemSelected -= Vm_ItemSelected;
        }

        private async void PalletLinesPageOld_Appearing(object sender, EventArgs e)
        {
            // Attached on every appearance to pair with the removal in Disappearing.
            vm.DeleteLine += Vm_DeleteLine;
            vm.ItemSelected += Vm_ItemSelected;

            if (firstShow)
            {
                firstShow = false;

                if (PageToClose != null)
                    Navigation.RemovePage(PageToClose);
            }

            // Reloads on every appearance, so lines added from the search results page show up
            // after it is popped.
            await RefreshData();
            FocusTextBox();
        }

        private void FocusTextBox()
        {
            searchEntry.Text = ""; //Need to clear in case back was pressed from item lines page.
            searchEntry.Focus();
        }

        private async void Vm_DeleteLine(Shipment_Pallet_Line line)
        {
            // Asks once per line. On No nothing is sent and the list is not reloaded.
            bool answer = await DisplayAlert(lrm.GetValue("DeleteQuestion"), lrm.GetValue("DeletePalletLineConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            if (answer == false)
            {
                return;
            }
            else
            {
                var request = false;
                try
                {
                    // Any exception is swallowed, leaving request false, so a thrown error and a
                    // false response both lead to the same error message.
                    request = await new Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Delete.Request(line).GetResponseAsync();
                }
                catch (Exception) { }

                if (request == false)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorDeletingLine"), lrm.GetValue("Ok"));
                }

                // Reloads whether or not the delete succeeded, so the list reflects the server
                // either way.
                await RefreshData();
            }
        }

        /// <summary>
        /// Sets IsBusy for the whole load, and the finally block clears it even when the load fails
        /// or the page is popped.
        /// </summary>
        private async Task RefreshData()
        {
            try
            {
                vm.IsBusy = true;

                await vm.LoadPalletLinesAsync();
            }
            catch (Exception ex)
            {
                if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadPalletContents"), lrm.GetValue("Ok"));
                }

                if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
                {
                    await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadBoxContents"), lrm.GetValue("Ok"));
                }

                // A failed load closes the page for every header type, including types that got no
                // message above.
                await Navigation.PopAsync();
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

        private async void Vm_ItemSelected(Shipment_Pallet_Line line)
        {
            // The selection is cleared right away, so choosing a line opens nothing here and
            // leaves no line selected.
            vm.SelectedPalletLine = null;
        }

        private async void searchEntry_Completed(object sender, EventArgs e)
        {
            try
            {
                vm.IsBusy = true;

                // The upper-cased text is written back to the entry, so the user sees exactly the
                // string that was queried.
                searchEntry.Text = searchEntry.Text.ToUpper();

                // The search is limited to the manifest's customer, not to the items already on
                // this pallet.
                var result = await new Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Query
                                                            .Request(new SearchQuery()
                                                            {
                                                                CustomerNo = Shipment_Manifest_Header.CustomerNo,
                                                                QueryString = searchEntry.Text
                                                            })
                                                            .GetResponseAsync();

                // The results page receives the header type, manifest ID, document number and
                // ship-to code. When it is popped, Appearing reloads this page's lines and clears
                // the entry.
                var searchResultPage = new SearchResultsPage(result, Shipment_Pallet_Header.HeaderType, Shipment_Pallet_Header.ManifestID, Shipment_Pallet_Header.DocumentNo, Shipment_Manifest_Header.ShipToCode);
                await Navigation.PushAsync(searchResultPage);
            }
            catch (Exception ex)
            {
                // Any failure in the query or in building and pushing the results page shows the
                // same server error message.
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ServerError"), lrm.GetValue("Ok"));
            }
            finally
            {
                vm.IsBusy = false;
            }
        }

        private void cameraButton_Clicked(object sender, EventArgs e)
        {
        }

        private void KeyboardToolbarItem_Clicked(object sender, EventArgs e)
        {
        }
    }
}

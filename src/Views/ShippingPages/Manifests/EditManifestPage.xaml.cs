/*
 * Lets the user edit an existing shipment manifest header's note and save it through the update
 * endpoint. The constructor seeds a new manifest view model from the given header and wires the
 * save button to ContinueAsync. ContinueAsync copies the edited note onto that header, sends the
 * update, shows a short toast and pops the page, or shows an error alert if any step throws.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditManifestPage : ContentPage
    {
        private readonly ViewModels.ShippingPages.Manifests.NewManifestViewModel vm;
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        private readonly TimeSpan snackbarTimespan = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Kept so the save step can modify and send the same header the page was opened with.
        /// </summary>
        private readonly Models.Data.API.TRO.Tables.Shipment_Manifest_Header Header;

        public EditManifestPage(Models.Data.API.TRO.Tables.Shipment_Manifest_Header header)
        {
            InitializeComponent();
            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            Header = header;

            vm = new ViewModels.ShippingPages.Manifests.NewManifestViewModel();
            vm.ManifestId = Header.DocumentNo;
            BindingContext = vm;

            ContinueButton.Title = lrm.GetValue("Save");
            ContinueButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            ContinueButton.FontSize = "18";
            ContinueButton.Value = "\uF0C7";
            ContinueButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await ContinueAsync(ContinueButton))
            });

            // The customer is rebuilt from the header's number and name only, with no lookup, so
            // the customer check in ContinueAsync starts out satisfied.
            vm.SelectedCustomer = new Models.Data.API.Navision.Tables.AlmeviaRomania.Customer()
            {
                No_ = Header.CustomerNo,
                Name = Header.CustomerName
            };

            // A null note becomes an empty string so the bound editor starts blank.
            vm.ManifestNote = header.ManifestNote ?? "";
        }

        private async Task ContinueAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            if (vm.SelectedCustomer == null)
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("YouMustSelectACustomer"), lrm.GetValue("Ok"));
                return;
            }

            try
            {
                // Reading and casting the stored login response throws if it is absent or of
                // another type, which jumps to the catch before any update is sent.
                _ = (Models.Authenticate.Response)App.Current.Properties["loginResponse"];

                // Only the note is copied back; the customer held by the view model is not written
                // to the header.
                Header.ManifestNote = vm.ManifestNote;

                await new Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.Update.Request(Header).GetResponseAsync();

                ToastOptions snackbarOptions = new ToastOptions()
                {
                    CornerRadius = 10,
                    Duration = snackbarTimespan,
                    MessageOptions = new MessageOptions()
                    {
                        Message = lrm.GetValue("ManifestUpdated")
                    }
                };
                // The 500 ms toast is awaited before the page is popped.
                await BottomBar.DisplayToastAsync(snackbarOptions);

                await Navigation.PopAsync();
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorUpdatingManifest"), lrm.GetValue("Ok"));
            }
            finally
            {
                // Clears the busy flag on success and on failure alike.
                vm.IsBusy = false;
            }
        }
    }
}

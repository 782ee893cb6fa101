/*
 * Lists the outstanding sales lines for the manifest's customer and ship-to code, and adds a
 * chosen quantity of one line to a pallet or box. When the page appears it subscribes to the view
 * model's ItemSelected event and loads the lines through RefreshData. RefreshData also runs after
 * a search is completed, a refresh click or a scan. Picking a line prompts for a quantity, posts a
 * create request for a pallet line, shows a toast and pops the page. The subscription is removed
 * when the page disappears, so selections are handled only while it is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.Converters;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.OutstandingSalesLines;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.ViewModels.ShippingPages.Manifests;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AddItemsPage : ContentPage
{
    private readonly AddItemsViewModel vm;
    private readonly Shipment_Pallet_Header Shipment_Pallet_Header;
    private readonly Shipment_Manifest_Header Shipment_Manifest_Header;

    private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;

    private bool firstShow = true;
    /// <summary>
    /// Read once at construction. Its location codes filter the query, and its username and company
    /// are stamped on each created line.
    /// </summary>
    private readonly Models.Authenticate.Response LoginResponse = (Models.Authenticate.Response)Application.Current.Properties["loginResponse"];
    private readonly TimeSpan snackbarTimespan = TimeSpan.FromMilliseconds(500);

    private readonly string LocationCode = "";

    public AddItemsPage(Shipment_Manifest_Header shipment_Manifest_Header, Shipment_Pallet_Header shipment_Pallet_Header)
    {
        InitializeComponent();
        BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

        Shipment_Manifest_Header = shipment_Manifest_Header;
        Shipment_Pallet_Header = shipment_Pallet_Header;

        vm = new AddItemsViewModel(shipment_Pallet_Header);
        BindingContext = vm;

        Title = lrm.GetValue("AvailableItems");
        // Appearing adds the ItemSelected handler and Disappearing removes it, so returning to the
        // page never leaves two handlers attached.
        Appearing += AddItemsPage_Appearing;
        Disappearing += AddItemsPage_Disappearing;

        NoItemsMessageLabel.Text = lrm.GetValue("NoAvailableItemsToAdd");
        // RefreshData calls ToUpper on this text, so it must not start out null.
        searchEntry.Text = "";
    }

    private void AddItemsPage_Disappearing(object sender, EventArgs e)
    {
        vm.ItemSelected -= Vm_ItemSelected;
    }

    private async void AddItemsPage_Appearing(object sender, EventArgs e)
    {
        vm.ItemSelected += Vm_ItemSelected;

        await RefreshData();
        FocusTextBox();
    }

    private void FocusTextBox()
    {
        searchEntry.Text = "";
        searchEntry.Focus();
    }

    private async Task RefreshData()
    {
        try
        {
            vm.IsBusy = true;

            // The upper-cased text is written back to the entry and also used as the search value
            // in the request.
            searchEntry.Text = searchEntry.Text.ToUpper();
            List<SALESLINESBYCUSTOMERANDSHIPTOCODE> listItems = await new Request(Shipment_Manifest_Header.CustomerNo, Shipment_Manifest_Header.ShipToCode, searchEntry.Text, LoginResponse.LocationCodes).GetResponseAsync();
            var tempList = new List<SALESLINESBYCUSTOMERANDSHIPTOCODE>();
            // Lines without the NoQuantity flag come first and flagged ones last, each group
            // ordered by shipment date and then item number. For example, a flagged line dated
            // earlier still follows an unflagged line dated later.
            tempList.AddRange(listItems.Where(t => !t.NoQuantity).OrderBy(t => t.ShipmentDate).ThenBy(t => t.No_));
            tempList.AddRange(listItems.Where(t => t.NoQuantity).OrderBy(t => t.ShipmentDate).ThenBy(t => t.No_));

            vm.SalesLines = tempList;
        }
        catch(Exception)
        {
            await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ServerError"), lrm.GetValue("Ok"));
        }
        finally
        { 
            vm.IsBusy = false;
        }
    }

    private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        // Clears the filter before reloading, so the request is sent with an empty search string.
        searchEntry.Text = "";

        await RefreshData();
        FocusTextBox();
    }

    private async void Vm_ItemSelected(SALESLINESBYCUSTOMERANDSHIPTOCODE view)
    {
        vm.SelectedSalesLine = null;

        
        decimal maxQuantity = view.QuantityCanAdd;
        string message = "";

        // Header types other than Pallet or Box leave the prompt with only the maximum line.
        if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
        {
            message = lrm.GetValue("EnterQuantityToAddToPallet");
        }
        else if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
        {
            message = lrm.GetValue("EnterQuantityToAddToBox");
        }

        RemoveDecimalsConverter removeDecimalsConverter = new RemoveDecimalsConverter();

        message += Environment.NewLine + lrm.GetValue("MaxOf") + " " + removeDecimalsConverter.Convert(view.QuantityCanAdd, typeof(string), null, lrm.CurrentCulture);
        // The title shows the item and order numbers. A maxLength of -1 means no length limit, and
        // Cancel returns null.
        string answer = await DisplayPromptAsync(view.No_ + " - " + view.DocumentNo_, message, lrm.GetValue("Ok"), lrm.GetValue("Cancel"), null, -1, Keyboard.Numeric, "");

        // Stays 0 on Cancel, so the check below returns without posting anything.
        decimal quantity = 0;

        if (answer != null)
        {
            try
            {
                // Non-numeric or empty text makes Convert.ToDecimal throw, which gives the same
                // alert as an out-of-range value. With a maximum of 10, "12" and "-1" are
                // rejected, while "0" passes here and then returns silently.
                if (Convert.ToDecimal(answer) > maxQuantity || Convert.ToDecimal(answer) < 0) { throw new Exception(); }
                quantity = Convert.ToDecimal(answer);
            }
            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("InvalidQuantity"), lrm.GetValue("Ok"));
                return;
            }
        }

        if (quantity == 0)
        {
            return;
        }

        try
        {
            vm.IsBusy = true; 

            // A null response is treated as failure and goes to the catch, which shows the alert
            // for the header type. The line's PalletID is the header's DocumentNo, and its time is
            // the local DateTime.Now.
            if(await new Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Create.Request(new Shipment_Pallet_Line
            {
                DateTime = DateTime.Now,
                Description =  view.Description,
                ItemNo = view.No_,
                LotNo = view.LotNo,
                ManifestID = Shipment_Pallet_Header.ManifestID,
                PalletID = Shipment_Pallet_Header.DocumentNo,
                Quantity = quantity,
                SalesOrderLineNo = view.LineNo_,
                SalesOrderNo = view.DocumentNo_,
                Username = LoginResponse.Username,
                Company = LoginResponse.Company,
                BrandCode = view.BrandCode,
                CustomerItemNo = view.CustomerItemNo,
                CustomerOrderNo = view.CustomerOrderNo,
                UOM = view.UOM,
                ProdOrderNo = view.ProdOrderNo

            }).GetResponseAsync() == null) { throw new Exception(); }

            message = "";

            if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
            {
                message = lrm.GetValue("ItemAddedToPallet");
            }
            else if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
            {
                message = lrm.GetValue("ItemAddedToBox");
            }

            var toastOptions = new ToastOptions
            {
                CornerRadius = 10,
                Duration = snackbarTimespan,
                MessageOptions = new MessageOptions
                {
                    Message = message
                }
            };

            await this.DisplayToastAsync(toastOptions);

            // A successful add returns to the previous page, and Disappearing then detaches the
            // selection handler.
            await Navigation.PopAsync();
        }
        catch (Exception)
        {
            // Header types other than Pallet or Box fail without any alert.
            if (Shipment_Pallet_Header.HeaderType == HeaderType.Pallet)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorAddingToPallet"), lrm.GetValue("Ok"));
            }
            else if (Shipment_Pallet_Header.HeaderType == HeaderType.Box)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorAddingToBox"), lrm.GetValue("Ok"));
            }

            return;
        }
        finally
        {
            // Runs even after the early return in the catch, so the busy flag is always cleared.
            vm.IsBusy = false;
        }
    }

    private async void searchEntry_Completed(object sender, EventArgs e)
    {
        await RefreshData();
    }

    private async void cameraButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            await Helper.VibrateButtonClick(sender);

            // The scanner comes from the platform's DependencyService registration. A null or
            // empty result returns early, and the finally block still refocuses the entry.
            string result = await DependencyService.Get<Interfaces.IQrScanningService>().ScanAsync();

            if (result == null || result.Length == 0) { return; }

            vm.SearchText = result;
            await RefreshData();
        }
        catch (Exception)
        {
            vm.SearchText = "";
        }
        finally
        {
            // FocusTextBox empties the entry even after a scan-driven refresh, but the lines
            // already loaded stay in the list.
            FocusTextBox();
        }
    }

    private void KeyboardToolbarItem_Clicked(object sender, EventArgs e)
    {
        searchEntry.ToggleKeyboard();
    }
}

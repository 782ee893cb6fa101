/*
 * Lets the user choose a new bin for one or more lots, either by scanning a QR code with the
 * camera button or by typing into the search entry. Both inputs go through UpdateBinAsync, which
 * uppercases the bin, asks for confirmation and hands the move to the view model. The page then
 * closes whether the move succeeds or fails, and a failure shows an error alert first. The view
 * model is built once from the lot lines and views given to the constructor, and it serves as the
 * binding context.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorraTra.Models.Data.API.WELVAVEX.Views;
using DorraTra.Models.Data.API.WELVAVEX.StoredProcedures;
using DorraTra.ViewModels.WarehousePages.Lots;
using DorraTra.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.WarehousePages.Lots
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseNewLocationPage : ContentPage
    {
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        private readonly ChooseNewLocationViewModel vm;


        public ChooseNewLocationPage(List<LotLine> lotLines, List<View_Pallet_Header_NeedsMoved> views)
        {
            InitializeComponent();
            // The count is shown only for several views, so three views give the "MoveLots" text
            // followed by "(3)".
            if (views.Count == 1)
            {
                Title = lrm.GetValue("MoveLot");
            }
            else
            {
                Title = lrm.GetValue("MoveLots") + "(" + views.Count.ToString() + ")";
            }


            #region Event Subscription
            Appearing += ChooseNewLocationPage_Appearing;
            #endregion


            #region Properties & Binding
            vm = new ChooseNewLocationViewModel(lotLines, views);
            BindingContext = vm;
            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            #endregion
        }

        private void ChooseNewLocationPage_Appearing(object sender, EventArgs e)
        {
            cameraButton.SetIsEnabled();
            searchEntry.Focus();
        }

        private async void btnCamera_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Helper.VibrateButtonClick(sender);
                string strReadText = await DependencyService.Get<IQrScanningService>().ScanAsync();
                // An empty scan result is treated as a cancelled scan. Any exception from the
                // vibration or the scan only returns focus to the entry.
                if (strReadText == string.Empty)
                {
                    return;
                }
                await UpdateBinAsync(strReadText);
            }
            catch (Exception)
            {
                searchEntry.Focus();
            }
        }

        private async void searchEntry_Completed(object sender, EventArgs e)
        {
            await UpdateBinAsync(searchEntry.Text);
        }

        private async Task UpdateBinAsync(string newBin)
        {
            try
            {

                // Null or empty input returns without a prompt. A declined prompt clears and
                // refocuses the entry so the user can try again.
                if ((newBin == null) || (newBin.Length == 0))
                {
                    return;
                }
               

                

                // The bin is uppercased before the prompt, so the message shows the same value
                // that is sent to the view model.
                newBin = newBin.ToUpper();
                string msg = string.Format(lrm.GetValue("MoveLotsMessage"), newBin);

                if (!await DisplayAlert(lrm.GetValue("Confirm"), 
                    msg, lrm.GetValue("Yes"), lrm.GetValue("Cancel"))) 
                {
                    searchEntry.Text = "";
                    searchEntry.Focus();
                    return;
                }


                vm.IsBusy = true;
                // A false result is turned into an exception so that it reaches the same error
                // alert and page pop as a thrown failure.
                if(!await vm.UpdateBinAsync(newBin))
                {
                    throw new Exception();
                }
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
                
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorMovingLot"), lrm.GetValue("Ok"));
                searchEntry.Text = "";
                await Navigation.PopAsync();
            }
            finally
            {
                // This runs on every path, including the early returns, so IsBusy never stays set
                // after the method ends.
                vm.IsBusy = false;
            }

        }

        private void KeyboardToolbarItem_Clicked(object sender, EventArgs e)
        {
            searchEntry.ToggleKeyboard();
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            searchEntry.Text = "";
            searchEntry.Focus();
        }
    }
}

/*
 * Code-behind for a picking page that asks its view model for the next production order item to
 * pick each time it appears. When none remain, it alerts the user and pops back; otherwise it
 * focuses the entry the view model marks visible. A button swaps scanner and keyboard entry
 * through a view model command, then refocuses.
 */
using System;
using DorraTra.CustomControls;
using DorraTra.ViewModels.CablingContentPages;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.CablingContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CablingPickProductionOrderItem : ContentPage
    {
        public bool ClearForm { get; set; }

        /// <summary>
        /// One view model instance lives as long as the page, so its state carries over between
        /// appearances.
        /// </summary>
        private CablingPickProductionOrderItemViewModel vm = new CablingPickProductionOrderItemViewModel();
        
        public CablingPickProductionOrderItem()
        {
            InitializeComponent();
        }

        private async void CablingPickProductionOrderItem_Appearing(object sender, EventArgs e)
        {
            vm.IsBusy = true;

            if (await vm.GetNextItemToPickAsync() == false)
            {
                await DisplayAlert("Complete", "There are no more items to pick", "OK");
                await Navigation.PopAsync();
                return;
            }
            else
            {
                if (vm.ScannerEntryVisible)
                {
                    scannerEntry.Focus();
                }
                else
                {
                    keyboardEntry.Focus();
                }
            }

            vm.IsBusy = false;
        }

        private async void Entry_Completed(object sender, EventArgs e)
        {

        }

        private void SwitchVisibilityButton_Clicked(object sender, EventArgs e)
        {
            vm.SwitchVisibility.Execute(null);
            
            // Read after the command runs, so focus goes to the entry just switched to.
            if (vm.ScannerEntryVisible)
            {
                scannerEntry.Focus();
            }
            else
            {
                keyboardEntry.Unfocus();
                keyboardEntry.Focus();
            }
        }
    }
}

/*
 * Lets a user look up a lot by typed text or a scanned QR code, passing the search to a view model
 * and reacting to the events it raises. A no-results or error event shows an alert. A
 * multiple-results event opens a list page where the user picks one lot. Picking a lot sets the
 * view model's Lot, and the item tile then opens the item lookup for that lot's item number. A
 * toolbar item shows or hides the soft keyboard for whichever extended entry last took focus.
 */
using DorraTra.ViewModels.WarehousePages.Lots;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.WarehousePages.Lots
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LotLookupPage : ContentPage
    {
        /// <summary>
        /// One view model serves as the binding context for the page's lifetime, and its events are
        /// wired once in the constructor.
        /// </summary>
        LotLookupViewModel vm = new LotLookupViewModel();
        readonly App app = (App)Application.Current;
        readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        Interfaces.ISoftwareKeyboardService _softwarekeyboardservice;

        public LotLookupPage()
        {
            InitializeComponent();

            // KeyboardToolbarItem_Clicked reads this service to decide whether to show or hide the
            // keyboard.
            _softwarekeyboardservice = app.Softwarekeyboardservice;

            this.BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            this.BindingContext = vm;
            vm.NoResults += Vm_NoResults;
            vm.MultipleResults += Vm_MultipleResults;
            vm.ItemSelected += Vm_ItemSelected;
            vm.Error += Vm_Error;
            this.Appearing += LotLookupPage_Appearing;
            // Recording the focused entry tells the keyboard toolbar item which entry to act on.
            searchEntry.Focused += ExtendedEntry_Focused;

            ItemButton.Title = lrm.GetValue("Item");
            ItemButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            ItemButton.FontSize = "18";
            ItemButton.Value = "\uf466";
            // The tap vibrates and then navigates, reading vm.Lot at tap time rather than at
            // construction.
            ItemButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await GoToItemAsync(ItemButton))
            });

        }
        private void Vm_ItemSelected()
        {
            FocusTextBox();
        }

        private async Task ViewCartridgesAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);
        }
        private async Task GoToItemAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);
            // The item number comes from whatever lot the view model holds now, such as one chosen
            // on the list page.
            await Navigation.PushAsync(new Views.SharedPages.Items.ItemLookupPage(vm.Lot.ItemNo));
        }

        private async void Vm_MultipleResults(List<Models.Data.API.WELVAVEX.StoredProcedures.LotHeader> Lots)
        {
            // Each multiple-results event builds a new list view model and subscribes to its
            // selection, so the lot picked there is handed back to this page's view model.
            LotListViewModel lvm = new LotListViewModel(Lots);
            lvm.ItemSelected += LotList_ItemSelected;
            await Navigation.PushAsync(new LotListPage(lvm, ""));
        }

        private async void LotList_ItemSelected(Models.Data.API.WELVAVEX.StoredProcedures.LotHeader Lot)
        {
            vm.Lot = Lot;
        }

        private async void Vm_NoResults()
        {
            // The alert is dispatched to the main thread whichever thread raised the event, and
            // focus returns to the entry only after the alert is dismissed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(lrm.GetValue("NoResults").ToUpper(), lrm.GetValue("LotNotFound"), lrm.GetValue("Ok"));
                FocusTextBox();
            });         
        }

        private async void Vm_Error(string message)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(lrm.GetValue("Error").ToUpper(), message, lrm.GetValue("Ok"));
                FocusTextBox();
                // Refocus Textbox after handling error
            });
            
        }

        
        private void LotLookupPage_Appearing(object sender, EventArgs e)
        {
            // Focusing on every appearance puts the cursor back in the search box, including on
            // return from the list or item page.
            FocusTextBox();
        }

        private async void Entry_Completed(object sender, EventArgs e)
        {
            // Null or empty text skips the search and only refocuses, so pressing Enter on a blank
            // box starts no lookup.
            if (vm.SearchText == null || vm.SearchText.Length == 0)
            {
                FocusTextBox();
                return;
            }
            await vm.Search();

        }

        private void FocusTextBox()
        {
            searchEntry.Focus();
        }

        private async void cameraButton_Clicked(object sender, EventArgs e)
        {
            try
            {

                await Helper.VibrateButtonClick(sender);

                var qrService = DependencyService.Get<Interfaces.IQrScanningService>();

                string response = await qrService.ScanAsync();
                // An empty scan result ends the handler without searching and leaves the current
                // search text unchanged.
                if (response == "")
                    return;

                vm.SearchText = response;
                await vm.Search();
            }
            catch (Exception)
            {
                // Any failure in scanning or searching clears the search text without showing a
                // message.
                vm.SearchText = "";
            }
        }

        private ExtendedEntry _currententry;
        private void ExtendedEntry_Focused(object sender, FocusEventArgs e)
        {
            // A sender that is not an ExtendedEntry leaves the field null, and the toolbar toggle
            // then does nothing.
            _currententry = sender as ExtendedEntry;

        }

        private void KeyboardToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (_currententry != null)
            {
                if (_softwarekeyboardservice.IsKeyboardVisible)
                {
                    _currententry.HideKeyboard();
                }
                else
                {
                    _currententry.ShowKeyboard();
                }

            }
        }
    }
}

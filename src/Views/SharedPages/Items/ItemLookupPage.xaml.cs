/*
 * Looks up an item by a typed or scanned number and shows it through a bound view model. Buttons
 * open its inventory, where-used list, BOM components and bulk code details, and let the user
 * view, add or delete the item's image. Searching is a single path: the page sets SearchText,
 * calls Search, and then reacts to the view model's NoResults, MultipleResults, ItemSelected or
 * Error event. Child list pages report a chosen row back through handlers that put that number
 * into SearchText and search again.
 */
#pragma warning disable CS1998 // Denne asynkrone metode mangler 'await'-operatorer, og den vil blive kørt synkront.

using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorraTra.ViewModels.SharedPages.Items;
using DorraTra.Interfaces;
using DorraTra.Models.Data.API.Image.Delete;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using DorraTra.ViewModels;
using Plugin.Media;
using Xamarin.CommunityToolkit.Helpers;
using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;
using DorraTra.ViewModels.SharedPages.BomComponents;
using DorraTra.Views.SharedPages.BomComponents;
using LoginResponse = DorraTra.Models.Authenticate.Response;


namespace DorraTra.Views.SharedPages.Items
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemLookupPage : ContentPage
    {
        /// <summary>
        /// The one view model bound to the page. Several methods declare a local also named vm for
        /// a child page, so they reach this one as this.vm.
        /// </summary>
        ItemLookupViewModel vm { get; set; } = new ItemLookupViewModel();
        readonly App app = (App)Application.Current;
        readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        /// <summary>
        /// Taken from App and used only to tell whether the on-screen keyboard is visible when the
        /// toolbar toggle is pressed.
        /// </summary>
        private ISoftwareKeyboardService _softwarekeyboardservice;
        /// <summary>
        /// The last entry to get focus. It stays null until an entry is focused, and until then the
        /// keyboard toggle does nothing.
        /// </summary>
        private ExtendedEntry _currententry;

        /// <summary>
        /// Number to search for on the next Appearing. It is set only by the second constructor and
        /// cleared once used.
        /// </summary>
        private string ItemNo = null;

        public ItemLookupPage()
        {
            Constructor();
        }

        /// <summary>
        /// Setting the field after Constructor is enough, because nothing searches before the
        /// page's Appearing event.
        /// </summary>
        public ItemLookupPage(string itemNo)
        {
            Constructor();

            this.ItemNo = itemNo;
        }
        /// <summary>
        /// Setup shared by both constructors. InitializeComponent must run first, because
        /// searchEntry and the four buttons are created by it and are used below.
        /// </summary>
        private void Constructor()
        {
            InitializeComponent();

            _softwarekeyboardservice = app.Softwarekeyboardservice;

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            BindingContext = vm;

            // Event handlers
            vm.NoResults += Vm_NoResults;
            // The view model reports the outcome of each Search through these events rather than a
            // return value, so every search result reaches the user through these handlers.
            vm.MultipleResults += Vm_MultipleResults;
            vm.ItemSelected += Vm_ItemSelected;
            vm.Error += Vm_Error;

            Appearing += ItemLookupPage_Appearing;
            searchEntry.Focused += ExtendedEntry_Focused;

            // Check for upload image permission
            vm.CanAddImage = false;
            // Reads the login response stored in application properties. The indexer throws if the
            // key is absent. Names are lower-cased before comparing, so a group named
            // "Scanner_Admin_Allow" also enables adding images.
            if (((LoginResponse)App.Current.Properties["loginResponse"]).SecurityGroups.Where(s => s.Name.ToLower() == "scanner_modifyimages_allow" || s.Name.ToLower() == "scanner_admin_allow").Count() > 0)
            {
                vm.CanAddImage = true;
            }

            // Setup buttons events

            // Inventory
            InventoryButton.Title = lrm.GetValue("Inventory");
            InventoryButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            InventoryButton.FontSize = "18";
            // Value is a single glyph drawn with the icon font set just above.
            InventoryButton.Value = "\uf494";
            // Each tile is a view rather than a button, so taps come through a gesture recognizer
            // whose command awaits the matching handler.
            InventoryButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await InventoryAsync(InventoryButton);
                })
            });

            // WhereUsed
            WhereUsedButton.Title = lrm.GetValue("WhereUsed");
            WhereUsedButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            WhereUsedButton.FontSize = "18";
            WhereUsedButton.Value = "\uf059";
            WhereUsedButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await WhereUsedAsync(WhereUsedButton);
                })
            });

            // BOM
            BomButton.Title = lrm.GetValue("BOM");
            BomButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            BomButton.FontSize = "18";
            BomButton.Value = "\uf6ff";
            BomButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await BomComponentsAsync(BomButton);
                })
            });

            // Bulk Code Details
            BulkCodeDetailsButton.Title = lrm.GetValue("BulkCodeDetails");
            BulkCodeDetailsButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            BulkCodeDetailsButton.FontSize = "18";
            BulkCodeDetailsButton.Value = "\uf1ea";
            BulkCodeDetailsButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await BulkCodeDetailsAsync(BulkCodeDetailsButton);
                })
            });
        }

        private void Vm_ItemSelected()
        {
            FocusTextBox();
        }

        /// <summary>
        /// Several matches: the list page shows them, and a chosen row comes back to
        /// ItemList_ItemSelected.
        /// </summary>
        private async void Vm_MultipleResults(List<Item> Items)
        {
            ItemListViewModel vm = new ItemListViewModel(Items);
            vm.ItemSelected += ItemList_ItemSelected;
            await Navigation.PushAsync(new ItemListPage(vm, ""));
        }

        private async void ItemList_ItemSelected(Item Item)
        {
            // Set scan text to returned item position nr. and initiate new search
            this.vm.SearchText = Item.No_;
            // Runs a normal search for the chosen number, so the result arrives through the usual
            // view model events.
            await this.vm.Search();
        }


        private async void Vm_NoResults()
        {
            // DisplayAlert and Focus are UI calls, so the work is posted to the main thread. The
            // handler returns before the alert is closed, and focus goes back to the entry once it
            // is dismissed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(lrm.GetValue("NoResults").ToUpper(), lrm.GetValue("ItemNotFound"), lrm.GetValue("Ok"));
                FocusTextBox();
            });
        }

        private async void Vm_Error(string message)
        {
            // Something went wrong
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(lrm.GetValue("Error").ToUpper(), message, lrm.GetValue("Ok"));
                FocusTextBox();
            });
        }

        private async Task InventoryAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            // Built from the currently shown item, which the field view model holds as Item.
            ItemInventoryListViewModel vm = new ItemInventoryListViewModel(this.vm.Item);

            await Navigation.PushAsync(new ItemInventoryListPage(vm));
        }

        /// <summary>
        /// Returns without a message when there is no usable camera or the user takes no photo.
        /// UploadImageAsync returns an empty string on success and error text otherwise.
        /// </summary>
        private async Task AddImageAsync()
        {
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    // Camera not available..
                    return;
                }

                MediaFile mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());

                if (mediaFile == null) return; // Check if there was an image recorded

                // Upload
                string result = await vm.UploadImageAsync(mediaFile);
                if (result.Length > 0)
                {
                    // Something went wrong
                    await DisplayAlert(lrm.GetValue("Error"), result, lrm.GetValue("Ok"));
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task DeleteImageAsync()
        {
            // Delete image
            Request deleteImageRequest = new Request(((LoginResponse)App.Current.Properties["loginResponse"]).Username, vm.Item.No_ + ".jpg");
            try
            {
                await deleteImageRequest.GetResponseAsync(0);
            }
            catch (Exception)
            {
                // On failure the alert is shown and the refresh below is skipped.
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ServerError"), lrm.GetValue("Ok"));
                return;
            }

            // Refresh item image
            vm.SearchText = vm.Item.No_;
            // Searching the same number again reloads the item, so the image shown reflects the
            // deletion.
            await vm.Search();
        }

        private async Task WhereUsedAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            // This constructor takes an item number rather than a list. The title becomes the
            // localized "WhereUsed" text, then " - 1000" for item 1000. Rows come back through the
            // same handler as multiple results.
            ItemListViewModel vm = new ItemListViewModel(this.vm.Item.No_);
            vm.ItemSelected += ItemList_ItemSelected;
            await Navigation.PushAsync(new ItemListPage(vm, lrm.GetValue("WhereUsed") + " - " + this.vm.Item.No_));
        }

        private async Task BomComponentsAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            // An empty production BOM number is treated as no BOM. The alert is shown and no list
            // page is opened.
            if(this.vm.Item.ProductionBomNo_ == "")
            {
                // No BOM
                await DisplayAlert(lrm.GetValue("BOM"), lrm.GetValue("NoBOM"), lrm.GetValue("Ok"));
                return;
            }

            BomComponentListViewModel vm = new BomComponentListViewModel(this.vm.Item.ProductionBomNo_);
            vm.ItemSelected += BomComponentList_ItemSelected;
            await Navigation.PushAsync(new BomComponentsListPage(vm));
        }

        private async Task BulkCodeDetailsAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);
            
            // Null bulk code details mean the item has none, so only the alert is shown.
            if (vm.Item.BulkCodeDetails == null)
            {
                // No bulk code
                await DisplayAlert(lrm.GetValue("BulkCodeDetails"), lrm.GetValue("NoBulkCodeDetails"), lrm.GetValue("Ok"));
                return;
            }

            await Navigation.PushAsync(new BulkDetailsPage(this.vm.Item.BulkCodeDetails));
        }

        private async void BomComponentList_ItemSelected(Production_BOM_Line Component)
        {
            // Set scan text to returned item position nr. and initiate new search
            this.vm.SearchText = Component.No_;
            // A component row chosen on the BOM page becomes the new search, just like a row from
            // the item list.
            await this.vm.Search();
        }

        /// <summary>
        /// Appearing also fires when returning from a pushed page. ItemNo is cleared before
        /// searching, so the incoming number is searched only once, while focus is restored every
        /// time.
        /// </summary>
        private async void ItemLookupPage_Appearing(object sender, EventArgs e)
        {
            // Check for incoming itemno
            if(this.ItemNo != null && this.ItemNo.Length > 0)
            {
                vm.SearchText = this.ItemNo;
                this.ItemNo = null;
                await vm.Search();
            }
            FocusTextBox();
        }

        /// <summary>
        /// Blank or null text is ignored. Otherwise the entry's current text is searched.
        /// </summary>
        private async void Entry_Completed(object sender, EventArgs e)
        {
            // Validate input
            if (vm.SearchText == null || vm.SearchText.Length == 0) return;

            // Search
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
                // The scanning service returns an empty string when nothing was scanned. A scanned
                // code replaces the search text and is searched at once. Any exception clears the
                // search text.
                string result = await DependencyService.Get<IQrScanningService>().ScanAsync();
                if (result == "") return; // Return if no barcode return
                vm.SearchText = result;
                await vm.Search();
            }
            catch (Exception)
            {
                vm.SearchText = "";
            }
        }

        private void ExtendedEntry_Focused(object sender, FocusEventArgs e)
        {
            // Set current entry
            _currententry = sender as ExtendedEntry;
        }

        /// <summary>
        /// Toggles the keyboard for the last focused entry, based on the service's current
        /// visibility.
        /// </summary>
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

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            await Helper.VibrateButtonClick(sender);

            // Zoom image
            Stormlion.PhotoBrowser.PhotoBrowser browser = new Stormlion.PhotoBrowser.PhotoBrowser();
            // A single photo built from the current image URL. Its title shows the item number and
            // description on two lines.
            browser.Photos = new List<Stormlion.PhotoBrowser.Photo>()
            {
                new Stormlion.PhotoBrowser.Photo()
                {
                    URL = vm.ImageUrl,
                    Title = vm.Item.No_ + Environment.NewLine + vm.Item.Description
                }
            };
            browser.Show();
        }

        private async void DeleteImageButton_Clicked(object sender, EventArgs e)
        {
            // Validate delete
            if (await DisplayAlert(lrm.GetValue("DeleteImage"), lrm.GetValue("DeleteImageConfirm"), lrm.GetValue("Yes").ToUpper(), lrm.GetValue("No").ToUpper()))
            {
                await DeleteImageAsync();
            }
        }

        private async void AddImageButton_Clicked(object sender, EventArgs e)
        {
            // A URL containing the item's own file name, such as "1000.jpg", means the item
            // already has an image, so the user confirms overwriting it. A null URL or any other
            // URL goes straight to the camera.
            if (vm.ImageUrl != null && vm.ImageUrl.Contains(vm.Item.No_ + ".jpg"))
            {
                // Allow to overwrite existing image?
                if (!await DisplayAlert(lrm.GetValue("AddImage"), lrm.GetValue("AddImageConfirm"), lrm.GetValue("Yes").ToUpper(), lrm.GetValue("No").ToUpper()))
                {
                    return;
                }
            }
            await AddImageAsync();
        }
    }
}

/*
 * Lets the user collect a set of lots for one lot type and then sends them to a page that picks
 * their new location. The constructor sets the title and creates the single view model that every
 * handler works through. Each time the page appears it subscribes to the view model's
 * item-selected and count events, and it unsubscribes when it disappears. Lots are added by typing
 * in the search entry, scanning with the camera or tapping a list row, and all three paths detect
 * duplicates by DocumentNo and show an undo or remove snackbar. The move button fetches lot lines
 * for every selected lot and pushes the location page, and the list reloads the next time this
 * page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.Interfaces;
using DorraTra.Models.Data.API.WELVAVEX.Views;
using DorraTra.Models.Data.API.WELVAVEX.StoredProcedures;
using DorraTra.Models;
using DorraTra.ViewModels.WarehousePages.Lots;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.WarehousePages.Lots
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BinContentsListPage : ContentPage
    {

        /// <summary>
        /// Created once in the constructor and used as the BindingContext; every handler reads or
        /// changes its SelectedLots, SearchText and IsBusy.
        /// </summary>
        readonly BinContentsListViewModel vm;

        readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        /// <summary>
        /// 1.5 seconds, shared by every "added" and "already selected" snackbar on this page.
        /// </summary>
        readonly TimeSpan snackbarTimespan = TimeSpan.FromMilliseconds(1500);

        /// <summary>
        /// When true, the next Appearing reloads the list instead of only refocusing the entry. It
        /// is cleared on the first load and set again after the location page is pushed.
        /// </summary>
        bool firstShow = true;

        public BinContentsListPage(MoveLotType lotType)
        {
            InitializeComponent();

            // A lot type other than these three leaves Title unchanged.
            if (lotType == MoveLotType.Production)
                Title = lrm.GetValue("ProductionLotsTitle");
            else if (lotType == MoveLotType.Packing)
                Title = lrm.GetValue("PackingLotsTitle");
            else if (lotType == MoveLotType.Other)
                Title = lrm.GetValue("OtherLotsTitle");


            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            vm = new BinContentsListViewModel(lotType);


            BindingContext = vm;

            Appearing += BinContentsListPage_Appearing;
            Disappearing += BinContentsListPage_Disappearing;

            // The button shows an icon glyph from this font instead of text, so the font family,
            // size and glyph are set together here.
            MoveLotsButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            MoveLotsButton.FontSize = "18";
            MoveLotsButton.Value = "\uF4CE";

            // The tap runs MoveLotsAsync with the button itself, so the vibration feedback is
            // applied to the tapped view.
            MoveLotsButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await MoveLotsAsync(MoveLotsButton)) });

        }

        /// <summary>
        /// Raised by the view model with the current count, e.g. i = 3 gives the localized
        /// "MoveLots" text followed by " (3)".
        /// </summary>
        private void Vm_MoveLotsButtonTitleUpdated(int i)
        {
            MoveLotsButton.Title = lrm.GetValue("MoveLots") + $" ({i})";
        }

        private async Task MoveLotsAsync(ContentView contentView)
        {
            // The click feedback finishes before the lots are fetched and the next page opens.
            await Helper.VibrateButtonClick(contentView);

            await ChooseNewBinAsync();
        }


        #region textbox searching
        private void FocusTextBox()
        {
            searchEntry.Focus();
        }
        #endregion

        #region on page appearing/load data/show dialog
        /// <summary>
        /// Paired with the subscriptions in Appearing, so each visible period has exactly one
        /// handler for each event. Without this, every return to the page would attach another
        /// handler, and each tap would then be handled more than once.
        /// </summary>
        private void BinContentsListPage_Disappearing(object sender, EventArgs e)
        {
            vm.ItemSelected -= Vm_ItemSelected;
            vm.MoveLotsButtonTitleUpdated -= Vm_MoveLotsButtonTitleUpdated;
        }

        private async void BinContentsListPage_Appearing(object sender, EventArgs e)
        {

            vm.ItemSelected += Vm_ItemSelected;
            vm.MoveLotsButtonTitleUpdated += Vm_MoveLotsButtonTitleUpdated;

            // Only the first appearance, or the first after a move, loads data. Returning from
            // other pages keeps the current list and selection.
            if (firstShow)
            {
                firstShow = false;
                await RefreshData();
            }
            else
            {
                FocusTextBox();
            }
        }

        /// <summary>
        /// If loading fails, the user is alerted and the page is popped, because no lot list is
        /// available. The finally block still clears IsBusy and refocuses the entry after the pop.
        /// </summary>
        private async Task RefreshData()
        {
            try
            {
                vm.IsBusy = true;


                await vm.SearchBinAsync();

            }

            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadLots"), lrm.GetValue("Ok"));
                await Navigation.PopAsync();
            }
            finally
            {
                vm.IsBusy = false;

                FocusTextBox();
            }
        }

        #endregion



        /// <summary>
        /// Returns at once when nothing is selected. Lot lines for each selected lot are gathered
        /// in selection order. If any fetch fails, the whole result is discarded and no navigation
        /// happens. For example, with three lots selected and the second failing, the lines already
        /// fetched for the first are dropped too.
        /// </summary>
        private async Task ChooseNewBinAsync()
        {
            if (vm.SelectedLots == null || vm.SelectedLots.Count == 0)
                return;

            List<LotLine> lotLines = new List<LotLine>();
            try
            {

                vm.IsBusy = true;

                // Each lot is awaited in turn, so fetches run one at a time and the first
                // exception stops the loop.
                foreach (var h in vm.SelectedLots)
                {
                    lotLines.AddRange(await vm.GetLotFromViewAsync(h));
                }

            }
            catch (Exception) //get lot failed notify user and clear list
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorGettingLot"), lrm.GetValue("Ok"));

                lotLines = null;
                FocusTextBox();
            }
            finally { vm.IsBusy = false; }

            if (lotLines != null)
            {

                // ToList hands the next page its own list of the selection, apart from the
                // collection this page keeps editing.
                var page = new ChooseNewLocationPage(lotLines, vm.SelectedLots.ToList());
                await Navigation.PushAsync(page);


                // Set after the push, so coming back to this page reloads the list and reflects
                // the lots that were moved.
                firstShow = true;

            }
        }

        #region toolbar buttons clicked
        private void KeyboardToolbarItem_Clicked(object sender, EventArgs e)
        {
            searchEntry.ToggleKeyboard();
        }
        /// <summary>
        /// Same load-and-recover sequence as RefreshData, started from the toolbar. A failure here
        /// also pops the page.
        /// </summary>
        private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
        {
            try
            {

                vm.IsBusy = true;


                await vm.SearchBinAsync();

            }

            catch (Exception)
            {
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("CouldNotLoadLots"), lrm.GetValue("Ok"));
                await Navigation.PopAsync();
            }
            finally
            {
                vm.IsBusy = false;

                FocusTextBox();
            }
        }
        #endregion

        #region lot list, search entry stuff

        private async void searchEntry_Completed(object sender, EventArgs e)
        {
            // A null search text is treated as empty and surrounding whitespace is removed. The
            // trimmed value is kept in barcode for the not-found message.
            vm.SearchText = (vm.SearchText ?? "").Trim();
            var barcode = vm.SearchText;
            if (vm.SearchText.Length == 0)
            {
                FocusTextBox();
                return;
            }

            // Called after SearchText has been normalized. A null result is handled as a lot that
            // is not in the loaded list.
            var lot = vm.SearchLot();
            if (lot != null)
            {
                // Duplicates are matched by DocumentNo, not by object reference, so a second
                // lookup of the same lot counts as already selected.
                if (!vm.SelectedLots.Any(l => l.DocumentNo == lot.DocumentNo))
                {
                    vm.SelectedLots.Add(lot);

                    var actions = new List<SnackBarActionOptions>();
                    actions.Add(new SnackBarActionOptions
                    {
                        Text = "Undo",
                        ForegroundColor = Color.Red,
                        Action = () =>
                        {
                            // Undo removes the same object that was just added.
                            vm.SelectedLots.Remove(lot);
                            return Task.CompletedTask;
                        }
                    });

                    var options = new SnackBarOptions
                    {
                        CornerRadius = 10,
                        Duration = snackbarTimespan,
                        MessageOptions = new MessageOptions { Message = "Lot Added!" },
                        Actions = actions
                    };

                    // Not awaited, so the entry is refocused at once while the snackbar is still
                    // showing.
                    _ = BottomBar.DisplaySnackBarAsync(options);
                }
                else
                {
                    var actions = new List<SnackBarActionOptions>();
                    actions.Add(new SnackBarActionOptions
                    {
                        Text = "Remove",
                        ForegroundColor = Color.White,
                        Action = () =>
                        {
                            vm.SelectedLots.Remove(lot);
                            return Task.CompletedTask;
                        }
                    });

                    var options = new SnackBarOptions
                    {
                        CornerRadius = 10,
                        Duration = snackbarTimespan,
                        BackgroundColor = Color.DarkRed,
                        MessageOptions = new MessageOptions { Message = "Lot Already Selected!" },
                        Actions = actions
                    };

                    _ = BottomBar.DisplaySnackBarAsync(options);
                }
            }
            else // lot not found in imported list
            {
                // The {lot} placeholder in the localized message is replaced with the trimmed
                // input, e.g. "  A12 " is shown as "A12".
                await DisplayAlert(lrm.GetValue("Alert"), lrm.GetValue("LotNotInList").Replace("{lot}", barcode), lrm.GetValue("Ok"));
            }

            FocusTextBox();

        }

        /// <summary>
        /// Fired by the view model when a list row is tapped. The selected header is cleared before
        /// the row is added or flagged as a duplicate.
        /// </summary>
        private async void Vm_ItemSelected(View_Pallet_Header_NeedsMoved view)
        {
            vm.SelectedPalletHeader = null;

            // Same add-or-duplicate rule as the search entry, keyed by DocumentNo.
            if (!vm.SelectedLots.Any(l => l.DocumentNo == view.DocumentNo))
            {
                vm.SelectedLots.Add(view);

                var actions = new List<SnackBarActionOptions>();
                actions.Add(new SnackBarActionOptions
                {
                    Text = "Undo",
                    ForegroundColor = Color.Red,
                    Action = () =>
                    {
                        vm.SelectedLots.Remove(view);
                        return Task.CompletedTask;
                    }
                });

                var options = new SnackBarOptions
                {
                    CornerRadius = 10,
                    Duration = snackbarTimespan,
                    MessageOptions = new MessageOptions { Message = "Lot Added!" },
                    Actions = actions
                };

                _ = BottomBar.DisplaySnackBarAsync(options);
            }
            else
            {
                var actions = new List<SnackBarActionOptions>();
                actions.Add(new SnackBarActionOptions
                {
                    Text = "Remove",
                    ForegroundColor = Color.White,
                    Action = () =>
                    {
                        vm.SelectedLots.Remove(view);
                        return Task.CompletedTask;
                    }
                });

                var options = new SnackBarOptions
                {
                    CornerRadius = 10,
                    Duration = snackbarTimespan,
                    BackgroundColor = Color.DarkRed,
                    MessageOptions = new MessageOptions { Message = "Lot Already Selected!" },
                    Actions = actions
                };

                _ = BottomBar.DisplaySnackBarAsync(options);
            }


            FocusTextBox();

        }

        /// <summary>
        /// Scans a code and runs it through the same lookup as typed input. A null or empty scan
        /// result changes nothing except refocusing the entry.
        /// </summary>
        private async void cameraButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Helper.VibrateButtonClick(sender);

                var scannedLot = await DependencyService.Get<IQrScanningService>().ScanAsync();
                if (scannedLot != null && scannedLot.Length > 0)
                {
                    // The scanned text is placed in SearchText before SearchLot is called, as in
                    // the typed path, but it is not trimmed.
                    vm.SearchText = scannedLot;

                    var lot = vm.SearchLot();
                    if (lot != null)
                    {
                        if (!vm.SelectedLots.Any(l => l.DocumentNo == lot.DocumentNo))
                        {
                            vm.SelectedLots.Add(lot);

                            var actions = new List<SnackBarActionOptions>();
                            actions.Add(new SnackBarActionOptions
                            {
                                Text = "Undo",
                                ForegroundColor = Color.Red,
                                Action = () =>
                                {
                                    vm.SelectedLots.Remove(lot);
                                    return Task.CompletedTask;
                                }
                            });

                            var options = new SnackBarOptions
                            {
                                CornerRadius = 10,
                                Duration = snackbarTimespan,
                                MessageOptions = new MessageOptions { Message = "Lot Added!" },
                                Actions = actions
                            };

                            // Unlike the other snackbars, this one is awaited, so the refocus in
                            // finally waits until it finishes.
                            await BottomBar.DisplaySnackBarAsync(options);
                        }
                        else
                        {
                            var actions = new List<SnackBarActionOptions>();
                            actions.Add(new SnackBarActionOptions
                            {
                                Text = "Remove",
                                ForegroundColor = Color.White,
                                Action = () =>
                                {
                                    vm.SelectedLots.Remove(lot);
                                    return Task.CompletedTask;
                                }
                            });

                            var options = new SnackBarOptions
                            {
                                CornerRadius = 10,
                                Duration = snackbarTimespan,
                                BackgroundColor = Color.DarkRed,
                                MessageOptions = new MessageOptions { Message = "Lot Already Selected!" },
                                Actions = actions
                            };

                            _ = BottomBar.DisplaySnackBarAsync(options);
                        }
                    }
                    else // lot not found in imported list
                    {
                        // Uses the raw scanned value in the not-found message.
                        await DisplayAlert(lrm.GetValue("Alert"), lrm.GetValue("LotNotInList").Replace("{lot}", scannedLot), lrm.GetValue("Ok"));
                    }

                }
            }
            catch (Exception)
            {

                // Any failure during scanning or lookup clears the search text and shows no alert.
                vm.SearchText = "";
            }
            finally
            {
                // Runs on every exit path, including an empty scan or an exception, so the entry
                // is ready for the next input.
                FocusTextBox();
            }
        }


        #endregion

    }
}

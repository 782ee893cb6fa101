/*
 * Shows the results of a manifest search and lets the user pick rows, each with a sales order line
 * and a quantity. Every picked row is then posted as a new shipment pallet line for the given
 * manifest and pallet or box. The constructor builds the view model from the search response and
 * wires three bottom-bar buttons, while the view model's row events are hooked to handlers only
 * while the page is on screen. Selection lives in the view model's SelectedLots and is toggled by
 * Vm_ItemSelected, which the select-all, quantity and sales-order handlers all route through.
 * UpdateSalesInfos keeps a sales order line from being chosen on two rows of the same item.
 */
using DorraTra.Models.Authenticate;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using Xamarin.Forms.Xaml;
using DorraTra.ViewModels.ShippingPages.Manifests;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Query;
using Xamarin.CommunityToolkit.UI.Views.Options;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Create;
using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchResultsPage : ContentPage
    {
        private readonly SearchResultsViewModel vm;
        private ContentPage PageToClose;
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        private bool firstShow = true;
        /// <summary>
        /// Read once, when the page is built, from the application property bag. The
        /// "loginResponse" key must already be stored and hold a Response, or construction throws.
        /// Its Username is stamped on every created pallet line.
        /// </summary>
        readonly Response LoginResponse = (Response)Application.Current.Properties["loginResponse"];
        /// <summary>
        /// Decides which confirmation text the Add button shows and which error text is shown on
        /// failure. Only Pallet and Box lead to a confirmation that can succeed.
        /// </summary>
        private readonly HeaderType HeaderType;
        private readonly string ManifestID;
        private readonly string PalletID;
        private readonly string ManifestShipToCode;
        /// <summary>
        /// Toasts from select-all stay visible for six seconds.
        /// </summary>
        private readonly TimeSpan snackbarTimespan = TimeSpan.FromMilliseconds(6000);
        public SearchResultsPage(SearchQueryResponse searchQueryResponse, HeaderType headerType, string manifestID, string palletID, string shipToCode)
        {
            InitializeComponent();
            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            // Each result gets its default sales info before the view model wraps the response, so
            // rows can show a sales order from the start.
            foreach (var r in searchQueryResponse.SearchQueryResults)
            {
                r.SelectDefaultSalesInfo();
            }

            HeaderType = headerType;
            ManifestID = manifestID;
            PalletID = palletID;
            ManifestShipToCode = shipToCode;
            vm = new SearchResultsViewModel(searchQueryResponse);
            BindingContext = vm;
            // Handlers are attached on Appearing and detached on Disappearing rather than here, so
            // the view model's events reach this page only while it is shown.
            Appearing += SearchResultsPage_Appearing;
            Disappearing += SearchResultsPage_Disappearing;

            CompleteButton.Title = lrm.GetValue("Add");
            CompleteButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            CompleteButton.FontSize = "18";
            CompleteButton.Value = "\uf061";
            CompleteButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // The tapped view is passed along so the helper can give button feedback
                    // before the action runs. The same pattern is used for the other two buttons.
                    await AddSelectedToPalletLineAsync(CompleteButton);
                })
            });

            SelectAllButton.Title = lrm.GetValue("SelectAll");
            SelectAllButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            SelectAllButton.FontSize = "18";
            SelectAllButton.Value = "\uF14A";
            SelectAllButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await SelectAllAsync(SelectAllButton);
                })
            });

            UnSelectAllButton.Title = lrm.GetValue("UnSelectAll");
            UnSelectAllButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            UnSelectAllButton.FontSize = "18";
            UnSelectAllButton.Value = "\uF0C8";
            UnSelectAllButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await UnSelectAllAsync(UnSelectAllButton);
                })
            });
        }

        private async void Vm_ReopenPallet(SearchQueryResult h)
        {
            try
            {
                // The answer to this yes/no question is not read, so either choice leads to the
                // same result.
                await DisplayAlert(lrm.GetValue("ReopenQuestion"), lrm.GetValue("ReopenConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async Task AddSelectedToPalletLineAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            // Stops early with an info alert so the user is never asked to confirm adding nothing.
            if (!vm.SelectedLots.Any())
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("NoSelectedItemsToAdd"), lrm.GetValue("Ok"));
                return;
            }

            bool confirmed = false;

            // If HeaderType is neither Pallet nor Box, no dialog is shown, confirmed stays false,
            // and the method returns without adding.
            if (HeaderType == HeaderType.Pallet)
                confirmed = await DisplayAlert(lrm.GetValue("Add") + "?", lrm.GetValue("AddSelectedItemsToPalletConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));

            if (HeaderType == HeaderType.Box)
                confirmed = await DisplayAlert(lrm.GetValue("Add") + "?", lrm.GetValue("AddSelectedItemsToBoxConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No"));

            if (!confirmed)
                return;

            // someErrors flags any failed create, and allErrors stays true until one succeeds. For
            // example, with three lots where one fails, the error alert is shown and the page
            // still closes. If all three fail, the alert is shown and the page stays open.
            bool someErrors = false;
            bool allErrors = true;

            // Each selected row becomes its own create request, sent one after another. A failure
            // on one row does not stop the rest.
            foreach (var i in vm.SelectedLots)
            {
                Shipment_Pallet_Line newShipmentPalletLine = new Shipment_Pallet_Line
                {
                    DateTime = DateTime.Now,
                    Description = i.Description,
                    ItemNo = i.ItemNo,
                    PalletID = PalletID,
                    ManifestID = ManifestID,
                    Quantity = i.QuantityToAdd,
                    SalesOrderNo = i.SelectedSalesInfo.SalesOrderNo,
                    SalesOrderLineNo = i.SelectedSalesInfo.SalesOrderLineNo,
                    Username = LoginResponse.Username
                };

                // A lot number is only sent when the search was by lot. Otherwise LotNo is set to
                // an empty string rather than left unset.
                if (vm.SearchQueryResponse.SearchQueryResponseType == SearchQueryResponseType.Lot)
                {
                    newShipmentPalletLine.LotNo = i.LotNumber;
                }
                else
                {
                    newShipmentPalletLine.LotNo = "";
                }

                var createRequestClass = new Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Create.Request(newShipmentPalletLine);

                try
                {
                    var response = await createRequestClass.GetResponseAsync();

                    // A null response is treated the same as a thrown exception, so both count as
                    // a failed line.
                    if (response == null)
                        throw new Exception();
                    else
                        allErrors = false;
                }
                catch (Exception)
                {
                    someErrors = true;
                }
            }

            if (someErrors)
                await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue(HeaderType == HeaderType.Box ? "ErrorAddingToBox" : "ErrorAddingToPallet"), lrm.GetValue("Ok"));

            if (allErrors)
                return;

            // Reached when at least one line was created, and it returns to the previous page.
            await Navigation.PopAsync();
        }
        private async Task SelectAllAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);
            // The two flags are independent, so one tap can both select some rows and show a toast
            // about rows it skipped.
            var someViewsHadErrors = false;
            var itemSelected = false;

            foreach (var view in vm.SearchQueryResults)
            {
                if (!view.IsSelected)
                {
                    // Only unselected rows that show a sales order and have a valid quantity are
                    // toggled. For example, with five unselected rows of which two lack a sales
                    // order, three are selected and a toast explains the skipped ones.
                    if (view.ShowSelectedSalesOrder && !view.QuantityToAddInvalid)
                    {
                        Vm_ItemSelected(view);
                        itemSelected = true;
                    }
                    else
                    {
                        someViewsHadErrors = true;
                    }
                }
            }

            if (someViewsHadErrors)
            {
                var snackbarOptions = new ToastOptions
                {
                    CornerRadius = 10,
                    Duration = snackbarTimespan,
                    MessageOptions = new MessageOptions
                    {
                        Message = lrm.GetValue("CouldNotSelectAllWithoutSalesOrder")
                    }
                };

                await BottomBar.DisplayToastAsync(snackbarOptions);
            }
            if (itemSelected)
            {
                // SelectAll is set true if at least one row was newly selected, even when some
                // rows were skipped.
                vm.SelectAll = true;
            }
        }

        private async Task UnSelectAllAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            // Each selected row goes through Vm_ItemSelected, which removes it from SelectedLots
            // because it is already there.
            foreach (var view in vm.SearchQueryResults)
            {
                if (view.IsSelected)
                {
                    Vm_ItemSelected(view);
                }
            }

            // Cleared unconditionally, even if nothing was selected.
            vm.SelectAll = false;
        }
        private void SearchResultsPage_Disappearing(object sender, EventArgs e)
        {
            // Mirrors the subscriptions in SearchResultsPage_Appearing, so a page shown again does
            // not get each handler twice.
            vm.ItemSelected -= Vm_ItemSelected;
            vm.ReopenPallet -= Vm_ReopenPallet;
            vm.SelectSalesOrder -= Vm_SelectSalesOrder;
            vm.UpdateQuantityToAdd -= Vm_UpdateQuantityToAdd;
        }

        private async void SearchResultsPage_Appearing(object sender, EventArgs e)
        {
            vm.ItemSelected += Vm_ItemSelected;
            vm.ReopenPallet += Vm_ReopenPallet;
            vm.SelectSalesOrder += Vm_SelectSalesOrder;
            vm.UpdateQuantityToAdd += Vm_UpdateQuantityToAdd;

            // This block runs only on the first appearance. It removes PageToClose from the
            // navigation stack if one is set, so Back does not return to it.
            if (firstShow)
            {
                firstShow = false;

                if (PageToClose != null)
                {
                    Navigation.RemovePage(PageToClose);
                    PageToClose = null;
                }
            }
        }

        /// <summary>
        /// Does nothing for a row without a sales order, since the upper limit comes from that
        /// order's available quantity.
        /// </summary>
        private async void Vm_UpdateQuantityToAdd(SearchQueryResult r)
        {
            if (r.SelectedSalesInfo != null)
            {
                var maxQuantity = r.SelectedSalesInfo.AvailableToAddQuantity;

                // In lot searches the limit is the smaller of the order's available quantity and
                // the lot quantity. For example, available 50 and lot 30 gives a maximum of 30.
                if (vm.SearchQueryResponse.SearchQueryResponseType == SearchQueryResponseType.Lot && r.LotQuantity < maxQuantity)
                    maxQuantity = r.LotQuantity;

                // The prompt is filled in with the current quantity, uses a numeric keyboard, and
                // has no length limit.
                var result = await DisplayPromptAsync(lrm.GetValue("NewQuantity"), lrm.GetValue("MaxOf") + " " + maxQuantity.ToString(), lrm.GetValue("Ok"), lrm.GetValue("Cancel"), r.QuantityToAdd.ToString(), -1, Keyboard.Numeric, "");

                // Cancel, an empty entry, or an unchanged value leaves the row as it is.
                if (result == null || result.Length == 0 || result == r.QuantityToAdd.ToString())
                    return;

                int quantity = 0;
                try
                {
                    // Non-numeric or out-of-range input makes Convert.ToInt32 throw. Any value
                    // above the maximum is sent down the same path, so both show the
                    // InvalidQuantity alert. With a maximum of 30, entering 40 ends here.
                    quantity = Convert.ToInt32(result);
                    if (quantity > maxQuantity)
                        throw new Exception();
                }
                catch (Exception)
                {
                    await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("InvalidQuantity"), lrm.GetValue("Ok"));
                    return;
                }

                // Negative entries pass the maximum check and are raised to zero here.
                if (quantity < 0)
                    quantity = 0;

                r.QuantityToAdd = quantity;

                // A selected row is taken out of SelectedLots after its quantity changes. Calling
                // Vm_ItemSelected on a row already in the list removes it, so the user must select
                // it again with the new quantity.
                if (r.IsSelected)
                    Vm_ItemSelected(r);
            }
        }

        private async void Vm_SelectSalesOrder(SearchQueryResult r)
        {
            var currentSelectedSalesInfo = r.SelectedSalesInfo;

            // Rows with no sales infos get no menu at all.
            if (r.SalesInfoCount > 0)
            {
                if (r.ProdOrderHasSalesOrder)
                {
                    await DisplayAlert(lrm.GetValue("Alert"), lrm.GetValue("YouCannotChangeSalesOrderWhenLinkedToProdOrder"), lrm.GetValue("Ok"));
                    return;
                }

                List<string> selectableSalesInfosText = new List<string>();

                // The menu offers only sales lines with quantity left that are not taken by
                // another row, and leaves out the row's current line. Entries are sorted by button
                // text.
                if (currentSelectedSalesInfo != null)
                    selectableSalesInfosText = r.SalesInfos.Where(s => !s.SelectedOnAnotherSearchQueryResult && s.AvailableToAddQuantity > 0 && (s.SalesOrderNo != currentSelectedSalesInfo.SalesOrderNo || s.SalesOrderLineNo != currentSelectedSalesInfo.SalesOrderLineNo)).Select(s => s.ButtonText).OrderBy(s => s).ToList();
                else
                    selectableSalesInfosText = r.SalesInfos.Where(s => !s.SelectedOnAnotherSearchQueryResult && s.AvailableToAddQuantity > 0).Select(s => s.ButtonText).OrderBy(s => s).ToList();

                // The "no sales order" choice is always first, so the menu has at least one option
                // even when every line is filtered out.
                selectableSalesInfosText.Insert(0, lrm.GetValue("NoSalesOrder"));

                string[] buttons = selectableSalesInfosText.ToArray();

                string action = await DisplayActionSheet(lrm.GetValue("SelectSalesOrder"), lrm.GetValue("Cancel"), null, buttons);

                if (action == null || action == lrm.GetValue("Cancel"))
                    return;

                if (action == lrm.GetValue("NoSalesOrder"))
                {
                    r.SelectedSalesInfo = null;
                }
                else
                {
                    // The chosen line is found again by its button text. If two lines share a
                    // text, the first match is used.
                    var chosenSalesInfo = r.SalesInfos.Where(s => s.ButtonText == action).First();

                    // A ship-to check applies only when the manifest already has a non-empty
                    // ship-to code. A line for a different code is refused and the selection is
                    // left unchanged.
                    if (ManifestShipToCode != null && ManifestShipToCode.Length > 0 && chosenSalesInfo.ShipToCode != ManifestShipToCode)
                    {
                        await DisplayAlert(lrm.GetValue("Alert"), lrm.GetValue("CannotCombineDifferentShipToCodes"), lrm.GetValue("Ok"));
                        return;
                    }

                    r.SelectedSalesInfo = chosenSalesInfo;
                }

                // As with a quantity change, a selected row is removed from SelectedLots once its
                // sales order changes.
                if (r.IsSelected)
                    Vm_ItemSelected(r);

                // Receives the selection from before the change, so the old line can be released
                // on sibling rows.
                await Task.Run(() => UpdateSalesInfos(r, currentSelectedSalesInfo));
            }
        }

        private void UpdateSalesInfos(SearchQueryResult r, SalesInfo previouslySelectedSalesInfo)
        {
            // The comparison is by reference. It is skipped only when a previous line existed and
            // the same object is still selected.
            if (previouslySelectedSalesInfo == null || r.SelectedSalesInfo != previouslySelectedSalesInfo)
            {
                // Siblings are rows of the same item from a different production order. These are
                // the rows that could compete for the same sales order line.
                var sameItemQueryResults = vm.SearchQueryResults.Where(s => s.ItemNo == r.ItemNo && s.ProdOrderNumber != r.ProdOrderNumber);

                foreach (var sameItemResult in sameItemQueryResults)
                {
                    if (r.SelectedSalesInfo != null)
                    {
                        // A sibling already holding the newly chosen order and line loses it, so
                        // the line stays with one row only.
                        if (sameItemResult.SelectedSalesInfo != null && sameItemResult.SelectedSalesInfo.SalesOrderNo == r.SelectedSalesInfo.SalesOrderNo && sameItemResult.SelectedSalesInfo.SalesOrderLineNo == r.SelectedSalesInfo.SalesOrderLineNo)
                            sameItemResult.SelectedSalesInfo = null;

                        foreach (var i in sameItemResult.SalesInfos.Where(s => s.SalesOrderNo == r.SelectedSalesInfo.SalesOrderNo && s.SalesOrderLineNo == r.SelectedSalesInfo.SalesOrderLineNo))
                        {
                            i.SelectedOnAnotherSearchQueryResult = true;
                        }
                    }

                    // The old line is released on siblings after the new one is marked taken,
                    // which lets them offer the old line again in their menus.
                    if (previouslySelectedSalesInfo != null)
                    {
                        foreach (var i in sameItemResult.SalesInfos.Where(s => s.SalesOrderNo == previouslySelectedSalesInfo.SalesOrderNo && s.SalesOrderLineNo == previouslySelectedSalesInfo.SalesOrderLineNo))
                        {
                            i.SelectedOnAnotherSearchQueryResult = false;
                        }
                    }
                }
            }
        }

        private async void Vm_ItemSelected(SearchQueryResult view)
        {
            // The view model's single-row selection is cleared on every call, whichever branch
            // follows.
            vm.SelectedSearchQueryResult = null;

            // A row counts as selected when SelectedLots holds an entry with the same ItemNo and
            // ProdOrderNumber. Calls on an unselected row try to add it, and calls on a selected
            // row remove it.
            if (!vm.SelectedLots.Any(l => l.ItemNo == view.ItemNo && l.ProdOrderNumber == view.ProdOrderNumber))
            {
                // Three checks run in this order before adding: a sales order is shown, the
                // quantity is not zero, and the quantity is valid. The first one that fails shows
                // its alert and nothing is added.
                if (!view.ShowSelectedSalesOrder)
                {
                    await DisplayAlert(lrm.GetValue("Alert"), lrm.GetValue("YouMustSelectASalesOrder"), lrm.GetValue("Ok"));
                    return;
                }

                if (view.QuantityToAdd == 0)
                {
                    await DisplayAlert(lrm.GetValue("Alert"), lrm.GetValue("QuantityCannotBeZero"), lrm.GetValue("Ok"));
                    return;
                }

                if (view.QuantityToAddInvalid)
                {
                    await DisplayAlert(lrm.GetValue("Alert"), lrm.GetValue("InvalidQuantity"), lrm.GetValue("Ok"));
                    return;
                }

                vm.SelectedLots.Add(view);

                // SelectAll turns on once the count of selected rows equals the view model's
                // LotCount.
                if (vm.SelectedLots.Count == vm.LotCount)
                {
                    vm.SelectAll = true;
                }
            }
            else
            {
                vm.SelectedLots.Remove(view);

                // SelectAll is cleared only when the last selected row is removed.
                if (vm.SelectedLots.Count == 0)
                {
                    vm.SelectAll = false;
                }
            }
        }
    }
}

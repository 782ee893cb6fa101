/*
 * Exercises the warehouse screens through AppDriver against ApiServer. The tests look up an item
 * by typing, scanning or picking from a list, and open its inventory, bulk code, BOM and
 * where-used pages. They add, view and delete an item image, with rights that depend on the user,
 * look up lots, and move picked lots to a bin. Scans go through a Scanner registered as
 * IQrScanningService just before the screen's camera button is tapped. Camera photos and the photo
 * browser are fed through static hooks on Plugin.Media.CrossMedia and Stormlion.PhotoBrowser. The
 * helpers find controls by walking the page's descendants, and they read list rows from the list's
 * ItemsSource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DorraTra.CustomControls;
using DorraTra.Interfaces;
using DorraTra.ViewModels.SharedPages.Items;
using DorraTra.ViewModels.WarehousePages.Lots;
using DorraTra.Views.SharedPages.BomComponents;
using DorraTra.Views.SharedPages.Items;
using DorraTra.Views.WarehousePages.Lots;
using Xamarin.Forms;
using Xunit;

namespace DorraTra.Tests
{
    // Warehouse jobs W1-W5: item lookup, item details and image, lot lookup, move lots.
    public class WarehouseTests
    {
        [Fact]
        public void W1_item_lookup_by_typed_or_scanned_number_shows_the_item_and_its_image()
        {
            using var app = LoggedIn();
            app.Tap("ItemLookup");
            app.Type("searchEntry", "FG-2000");
            app.Enter("searchEntry");
            Assert.Contains("Pump housing 200", Texts(app.Showing<ItemLookupPage>()));
            // The image source is a URI under the live data's Files path, named after the item
            // number.
            Assert.EndsWith("/live/Files/FG-2000.jpg", Image(app).Source is UriImageSource u ? u.Uri.ToString() : null);
            Assert.True(Image(app).IsVisible);

            // CP-0010 has no image, so scanning it both replaces the item shown and hides the
            // image.
            Scan(app, "CP-0010");
            Assert.Contains("Filter cartridge", Texts(app.Screen));
            Assert.False(Image(app).IsVisible);
        }

        [Fact]
        public void W1_several_hits_open_the_item_list_and_the_one_picked_is_looked_up()
        {
            using var app = LoggedIn();
            app.Tap("ItemLookup");
            app.Type("searchEntry", "filter");
            app.Enter("searchEntry");
            app.Showing<ItemListPage>();
            // "filter" matches three items, listed in this order.
            Assert.Equal(new[] { "FG-1000", "FG-1001", "CP-0010" }, Rows(app).Cast<Models.Data.API.Navision.Tables.AlmeviaRomania.Item>().Select(i => i.No_));
            app.Select(List(app), 1);
            // Picking row 1 opens the lookup page bound to that item.
            Assert.Equal("FG-1001", ((ItemLookupViewModel)app.Showing<ItemLookupPage>().BindingContext).Item.No_);
        }

        [Fact]
        public void W1_a_search_that_clears_the_item_while_its_image_loads_leaves_no_image()
        {
            using var app = LoggedIn();
            app.Tap("ItemLookup");
            // The view model is read directly so its Item and HasImage can be checked while work
            // is still pending.
            var vm = (ItemLookupViewModel)app.Screen.BindingContext;
            var entry = app.Find<Entry>("searchEntry");
            entry.Text = "FG-2000";
            // Completed is raised directly rather than through app.Enter, so the loop below can
            // step main-thread work by hand.
            entry.SendCompleted();
            // The item is shown; its image is still being asked for.
            for (var i = 0; i < 1000 && vm.Item == null; i++) { if (!MainThreadContext.Current.RunOne()) System.Threading.Thread.Sleep(10); }
            entry.Text = "NOPE-42";
            entry.SendCompleted();
            // Idle lets the late image answer arrive after the failed search has cleared the item,
            // and HasImage must still be false.
            app.Idle();
            Assert.Equal("NO RESULTS", app.Dialogs.Last().Title);
            Assert.False(vm.HasImage);
        }

        [Theory]
        [InlineData("ItemLookup", "Item not found.")]
        [InlineData("LotLookup", "Lot not found.")]
        public void An_unknown_number_gives_the_no_results_alert(string tile, string message)
        {
            using var app = LoggedIn();
            app.Tap(tile);
            app.Type("searchEntry", "NOPE-42");
            app.Enter("searchEntry");
            Assert.Equal(("NO RESULTS", message), (app.Dialogs.Last().Title, app.Dialogs.Last().Message));
            // The unknown number is not left on the page as if it had been found.
            Assert.DoesNotContain("NOPE-42", Texts(app.Screen));
        }

        [Fact]
        public void W2_inventory_where_used_bom_and_bulk_code_of_an_item()
        {
            using var app = LoggedIn();
            app.Tap("ItemLookup");
            app.Type("searchEntry", "FG-1000");
            app.Enter("searchEntry");

            app.Tap("InventoryButton");
            app.Showing<ItemInventoryListPage>();
            // Inventory rows are one per location with their quantity: 500 at WH1 and 120 at WH2.
            Assert.Equal(new[] { "WH1 500", "WH2 120" }, Rows(app).Cast<Models.Data.API.Navision.AlmeviaRomania.Items.Inventory.QtyLocation>().Select(q => q.Location + " " + q.Quantity));
            app.Back();

            app.Tap("BulkCodeDetailsButton");
            // The static "Quantity" caption and the " - " separator are left out, leaving the
            // code, description and quantity.
            Assert.Equal(new[] { "BLK-10", "Filter bulk box", "960" }, Texts(app.Showing<BulkDetailsPage>()).Where(t => t != "Quantity" && t != " - "));
            app.Back();

            app.Tap("BomButton");
            app.Showing<BomComponentsListPage>();
            Assert.Equal(2, Rows(app).Count);
            // Row 1 is the second of FG-1000's two BOM components; its item page then shows it.
            app.Select(List(app), 1);
            Assert.Contains("O-ring 20 mm", Texts(app.Showing<ItemLookupPage>()));

            app.Tap("WhereUsedButton");
            // The where-used list is titled with the component's number, CP-0020.
            Assert.Equal("Where used - CP-0020", app.Showing<ItemListPage>().Title);
            // Picking FG-2000 from the where-used list opens that item's lookup page.
            Assert.Equal(new[] { "FG-1000", "FG-2000" }, Rows(app).Cast<Models.Data.API.Navision.Tables.AlmeviaRomania.Item>().Select(i => i.No_));
            app.Select(List(app), 1);
            Assert.Contains("Pump housing 200", Texts(app.Showing<ItemLookupPage>()));
        }

        [Theory]
        [InlineData("BomButton", "BOM", "This item has no BOM.")]
        [InlineData("BulkCodeDetailsButton", "Bulk code details", "This item has no bulk code details.")]
        public void An_item_without_bom_or_bulk_code_gives_an_alert(string button, string title, string message)
        {
            using var app = LoggedIn();
            app.Tap("ItemLookup");
            // CP-0010 has neither a BOM nor bulk code details, so each button raises its alert and
            // the page stays.
            app.Type("searchEntry", "CP-0010");
            app.Enter("searchEntry");
            app.Tap(button);
            app.Showing<ItemLookupPage>();
            Assert.Equal((title, message), (app.Dialogs.Last().Title, app.Dialogs.Last().Message));
        }

        [Fact]
        public void W3_image_added_from_the_camera_is_served_zoomed_and_deleted()
        {
            using var app = LoggedIn();
            app.Tap("ItemLookup");
            app.Type("searchEntry", "FG-1001");
            app.Enter("searchEntry");
            var vm = (ItemLookupViewModel)app.Screen.BindingContext;
            Assert.False(vm.HasImage);

            // A new Guid in the file name keeps concurrent runs from sharing the photo.
            var photo = Path.Combine(Path.GetTempPath(), "dorratra-test-" + Guid.NewGuid().ToString("N") + ".jpg");
            // The bytes are arbitrary; they only need to come back unchanged from the server.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
            // The next photo taken from the camera returns this file.
            Plugin.Media.CrossMedia.NextPhotoPath = photo;
            app.Tap(Button(app, "AddImage"));
            Assert.True(vm.HasImage && vm.CanDeleteImage);
            var served = new MemoryStream();
            Get(vm.ImageUrl).Content.ReadAsStream().CopyTo(served);
            // The server returns exactly the bytes that were uploaded.
            Assert.Equal(File.ReadAllBytes(photo), served.ToArray());
            File.Delete(photo);

            var shown = new List<string>();
            // Shown is a static event, so the handler is removed in finally to keep it from
            // leaking into other tests.
            Action<Stormlion.PhotoBrowser.PhotoBrowser> onShown = b => shown.AddRange(b.Photos.Select(p => p.URL));
            Stormlion.PhotoBrowser.PhotoBrowser.Shown += onShown;
            try { app.Tap(Image(app)); } finally { Stormlion.PhotoBrowser.PhotoBrowser.Shown -= onShown; }
            // Tapping the image opens the browser with exactly the one image URL.
            Assert.Equal(new[] { vm.ImageUrl }, shown);

            // "YES" answers the confirmation raised by the delete button.
            app.Answer("YES").Tap(Button(app, "DeleteImage"));
            Assert.Equal("Are you sure you want to delete this image?", app.Dialogs.Last().Message);
            Assert.False(Image(app).IsVisible);
            // After deleting, the captured image URL returns 404.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, Get(shown[0]).StatusCode);
        }

        [Fact]
        public void W3_an_image_deleted_while_the_server_is_unreachable_gives_the_server_error_alert()
        {
            using var app = LoggedIn();
            app.Tap("ItemLookup");
            app.Type("searchEntry", "FG-2000");
            app.Enter("searchEntry");
            // The server stops after the item and its image have loaded, so only the delete fails.
            app.StopServer();
            app.Answer("YES").Tap(Button(app, "DeleteImage"));
            Assert.Equal("Server error", app.Dialogs.Last().Message);
        }

        [Theory]
        [InlineData("ana", "ana123", true)]
        [InlineData("admin", "admin1", true)]
        [InlineData("ion", "ion123", false)]
        public void Adding_and_deleting_images_need_the_modify_images_or_admin_group(string user, string password, bool allowed)
        {
            using var app = new AppDriver();
            // The queued "EN" answers a dialog raised during this login, before the user's rights
            // apply.
            app.Answer("EN").LogIn(user, password);
            app.Tap("ItemLookup");
            app.Type("searchEntry", "FG-2000");
            app.Enter("searchEntry");
            Assert.True(Image(app).IsVisible);
            // The first two accounts see the add and delete buttons; the third does not, though it
            // can still see the image.
            Assert.Equal(allowed, Button(app, "AddImage").IsVisible);
            Assert.Equal(allowed, Button(app, "DeleteImage").IsVisible);
        }

        [Fact]
        public void W4_lot_lookup_shows_the_lot_and_opens_its_item()
        {
            using var app = LoggedIn();
            app.Tap("LotLookup");
            app.Type("searchEntry", "PCK0001");
            app.Enter("searchEntry");
            // The lot's page shows its location, PRD FIN 1.
            Assert.Contains("PRD FIN 1", Texts(app.Showing<LotLookupPage>()));
            app.Tap("ItemButton");
            // The item button opens the item the lot belongs to.
            Assert.Equal("FG-1001", ((ItemLookupViewModel)app.Showing<ItemLookupPage>().BindingContext).Item.No_);
        }

        [Fact]
        public void W4_several_lots_open_the_lot_list_and_the_one_picked_is_shown()
        {
            using var app = LoggedIn();
            app.Tap("LotLookup");
            // FG-1000 matches three lots, so the lot list opens instead of a single lot.
            app.Type("searchEntry", "FG-1000");
            app.Enter("searchEntry");
            app.Showing<LotListPage>();
            Assert.Equal(3, Rows(app).Count);
            app.Select(List(app), 1);
            Assert.Contains("WH1 / A-01-01", Texts(app.Showing<LotLookupPage>()));
            // Row 1 is lot PRD0003, stored at WH1 / A-01-01.
            Assert.Contains("PRD0003", Texts(app.Screen));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void W5_picked_lots_move_to_the_bin_and_leave_the_list(int tab)
        {
            using var app = LoggedIn();
            var main = (TabbedPage)app.Page;
            // The MoveLots tile is reached from both the first and the second tab.
            main.CurrentPage = main.Children[tab];
            app.Idle();
            app.Tap("MoveLots");
            // The list shows the lots that need moving, PRD0001 and PRD0002.
            Assert.Equal(new[] { "PRD0001", "PRD0002" }, Lots(app).Select(l => l.DocumentNo));
            app.Select(List(app), 0);
            // One lot is picked from the list and the other by a lower-case search, and each
            // raises "Lot Added!".
            app.Type("searchEntry", "prd0002");
            app.Enter("searchEntry");
            Assert.Equal(new[] { "Lot Added!", "Lot Added!" }, app.Dialogs.Select(d => d.Message));

            app.Tap("MoveLotsButton");
            app.Showing<ChooseNewLocationPage>();
            // The location page lists the production orders of the selected lots.
            Assert.Equal(new[] { "PO-5001", "PO-5002" }, Rows(app).Cast<Models.Data.API.WELVAVEX.StoredProcedures.LotLine>().Select(l => l.ProdOrder));
            app.Type("searchEntry", "b-02-03");
            app.Answer("Yes").Enter("searchEntry");
            // The lower-case bin typed shows upper-case in the confirmation, which the queued
            // "Yes" accepts.
            Assert.Equal("Move the selected lots to location B-02-03?", app.Dialogs.Last().Message);

            app.Showing<BinContentsListPage>();
            // Moved lots leave the list, which is now empty.
            Assert.Empty(Lots(app));
            // Every PRD000x lot except PRD0003 must now be at location PRD FIN 1 and bin B-02-03,
            // marked as moved by this user.
            var moved = ApiServer.Data(app.Api, "live")["Lots"].AsArray().Where(l => l["DocumentNo"].ToString().StartsWith("PRD000") && l["DocumentNo"].ToString() != "PRD0003").ToList();
            Assert.All(moved, l => Assert.Equal(("PRD FIN 1", "B-02-03", "ana"), (l["CurrentLocation"].ToString(), l["CurrentBin"].ToString(), l["LastMovedUsername"].ToString())));
            // The move time is parsed from the server data and must be under a minute old.
            Assert.All(moved, l => Assert.True(DateTime.Now - DateTime.Parse(l["LastMovedDateTime"].ToString()) < TimeSpan.FromMinutes(1)));
        }

        [Fact]
        public void W5_a_scanned_lot_not_in_the_list_gives_an_alert()
        {
            using var app = LoggedIn();
            app.Tap("MoveLots");
            Scan(app, "PCK0001");
            Assert.Equal(("Alert", "Lot PCK0001 is not in the list."), (app.Dialogs.Last().Title, app.Dialogs.Last().Message));
            // Nothing was selected, and the bottom bar stays hidden while no lot is selected.
            Assert.Empty(((BinContentsListViewModel)app.Screen.BindingContext).SelectedLots);
            Assert.False(app.Find<View>("BottomBar").IsVisible);
        }

        [Fact]
        public void W5_picking_a_lot_offers_undo_and_picking_it_again_offers_remove()
        {
            using var app = LoggedIn();
            app.Tap("MoveLots");
            var vm = (BinContentsListViewModel)app.Screen.BindingContext;
            // Picking a lot raises "Lot Added!"; answering "Undo" deselects it at once.
            app.Answer("Undo").Select(List(app), 0);
            Assert.Empty(vm.SelectedLots);
            app.Select(List(app), 0);
            // Picking a selected lot again raises "Lot Already Selected!"; answering "Remove"
            // deselects it.
            app.Answer("Remove").Select(List(app), 0);
            Assert.Equal(new[] { "Lot Added!", "Lot Added!", "Lot Already Selected!" }, app.Dialogs.Select(d => d.Message));
            Assert.Empty(vm.SelectedLots);
        }

        [Fact]
        public void W5_enter_on_the_empty_search_and_a_lot_searched_after_the_lots_failed_to_load()
        {
            using var app = LoggedIn();
            app.Tap("MoveLots");
            // Enter on the empty search must pass without failing.
            app.Enter("searchEntry");
            app.Select(List(app), 0);
            app.StopServer();
            // With the server stopped, moving the selected lot fails with the error alert.
            app.Tap("MoveLotsButton");
            Assert.Equal("Error getting the lot.", app.Dialogs.Last().Message);
            app.Type("searchEntry", "PRD0002");
            app.Enter("searchEntry");
            // With the server still stopped, a lot that the list showed is reported as not in the
            // list.
            Assert.Equal("Lot PRD0002 is not in the list.", app.Dialogs.Last().Message);
        }

        static AppDriver LoggedIn()
        {
            return new AppDriver().LogIn("ana", "ana123");
        }

        // Scans text with the screen's camera button.
        static void Scan(AppDriver app, string text)
        {
            // Registering a new singleton replaces the earlier scanner, so each Scan returns its
            // own text.
            DependencyService.RegisterSingleton<IQrScanningService>(new Scanner(text));
            app.Tap(app.Screen.Descendants().OfType<CameraButton>().First());
        }

        /// <summary>
        /// A stub scanner that returns the text it was built with at once, without a camera.
        /// </summary>
        sealed class Scanner : IQrScanningService
        {
            readonly string text;
            public Scanner(string text) => this.text = text;
            public Task<string> ScanAsync() => Task.FromResult(text);
        }

        /// <summary>
        /// Sends a synchronous GET with a new HttpClient and returns the response, whatever its
        /// status.
        /// </summary>
        static HttpResponseMessage Get(string url) => new HttpClient().Send(new HttpRequestMessage(HttpMethod.Get, url));
        /// <summary>
        /// Single requires the page to have exactly one ImageButton.
        /// </summary>
        static ImageButton Image(AppDriver app) => app.Screen.Descendants().OfType<ImageButton>().Single();
        /// <summary>
        /// Finds the one button whose text equals the localized string for key in the current
        /// culture.
        /// </summary>
        static Button Button(AppDriver app, string key) => app.Screen.Descendants().OfType<Button>().Single(b => b.Text == Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.GetValue(key));
        static ListView List(AppDriver app) => app.Screen.Descendants().OfType<ListView>().Single();
        /// <summary>
        /// A list with no ItemsSource yields no rows.
        /// </summary>
        static List<object> Rows(AppDriver app) => (List(app).ItemsSource ?? new object[0]).Cast<object>().ToList();
        static List<Models.Data.API.WELVAVEX.Views.View_Pallet_Header_NeedsMoved> Lots(AppDriver app) => Rows(app).Cast<Models.Data.API.WELVAVEX.Views.View_Pallet_Header_NeedsMoved>().ToList();

        // The texts of the visible labels of a page.
        static List<string> Texts(Page page) => page.Descendants().OfType<Label>().Where(l => Visible(l)).Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)).ToList();
        /// <summary>
        /// An element that is not a VisualElement counts as visible; a VisualElement counts only if
        /// it and every ancestor up to the root are visible.
        /// </summary>
        static bool Visible(Element e) => e is not VisualElement v || (v.IsVisible && (v.Parent == null || Visible(v.Parent)));
    }
}

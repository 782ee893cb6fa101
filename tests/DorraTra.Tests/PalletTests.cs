/*
 * Drives the app through AppDriver against an in-process ApiServer to check pallet work: adding
 * and removing sales lines, completing a pallet with its type, dimensions and weight, printing and
 * reprinting its manifest, and the older lines page with its search results. Each test opens a
 * fresh driver with OpenPallet or OpenOld. It queues the answers to the dialogs it expects with
 * Answer before the tap that raises them. It then checks the screen, the recorded dialogs and the
 * server's "live" data. Lines, Prints and Field read pallets, lines and prints straight from that
 * JSON. StopServer makes later calls fail so the error alerts can be checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.Views;
using DorraTra.Views.ShippingPages.Manifests;
using Xamarin.Forms;
using Xunit;

namespace DorraTra.Tests
{
    // M4 lines of a pallet/box, M5 completing and printing it, M8 the old lines page and its search results.
    public class PalletTests
    {
        [Fact]
        public void M4_adds_a_sales_line_removes_lines_and_deletes_the_empty_pallet()
        {
            using var app = OpenPallet(0);
            app.TapToolbar<AddToolbarItem>();
            app.Showing<AddItemsPage>();
            // The add page offers the two items of the manifest's sales lines, FG-1000 and
            // FG-1001.
            Assert.Equal(new[] { "FG-1000", "FG-1001" }, Rows(app).Select(r => Text(r, "No_")));
            // Queued for the quantity prompt raised when row 1 (FG-1001) is picked.
            app.Answer("20");
            app.Select(List(app), 1);
            var page = app.Showing<PalletLinesPage>();
            // PAL000001 already held a 50 line, so adding 20 leaves two lines; sorting makes the
            // check independent of line order.
            Assert.Equal(new[] { 20m, 50m }, Lines(app, "PAL000001").Select(l => DecimalField(l, "Quantity")).OrderBy(q => q));
            Assert.Equal(2, Rows(app).Count);

            // ToList takes a snapshot because the rows change as lines are deleted; each row's
            // first button deletes it, and every delete asks for confirmation, so one "Yes" is
            // queued per row.
            foreach (var row in Rows(app).ToList()) { app.Answer("Yes"); app.Tap(All(row).OfType<Button>().First()); }
            Assert.Empty(Lines(app, "PAL000001"));
            app.Answer("Yes");
            // Only once the pallet has no lines left is it deleted, returning to the pallets list
            // and removing it from the server data.
            app.Tap("DeleteButton");
            Assert.IsType<PalletsPage>(app.Screen);
            Assert.DoesNotContain(ApiServer.Data(app.Api, "live")["Pallets"].AsArray(), p => Field(p, "DocumentNo") == "PAL000001");
        }

        /// <summary>
        /// FG-1001 has 30 on hand, so 31 is one over the limit and -5 is below zero.
        /// </summary>
        [Theory]
        [InlineData("31")]
        [InlineData("-5")]
        public void M4_a_quantity_above_what_can_be_added_or_below_zero_is_refused(string quantity)
        {
            using var app = OpenPallet(0);
            app.TapToolbar<AddToolbarItem>();
            app.Answer(quantity);
            app.Select(List(app), 1); // FG-1001: 30 on hand
            Assert.Equal("Invalid quantity.", app.Dialogs.Last().Message);
            app.Showing<AddItemsPage>();
            // The pallet keeps only the line it started with, so nothing was added.
            Assert.Single(Lines(app, "PAL000001"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void M4_a_line_removed_while_the_server_is_unreachable_gives_the_error_alert(bool oldPage)
        {
            // The same removal failure is checked on the new lines page and on PalletLinesPageOld.
            using var app = oldPage ? OpenOld() : OpenPallet(0);
            // The server stops after the page has loaded, so rows are shown but the delete request
            // fails.
            app.StopServer();
            app.Answer("Yes");
            app.Tap(All(Rows(app)[0]).OfType<Button>().First());
            Assert.Contains(app.Dialogs, d => d.Message == "Error deleting the line.");
        }

        [Fact]
        public void M5_completes_the_pallet_prints_its_manifest_and_reprints_it()
        {
            using var app = OpenPallet(0);
            app.Tap("CompleteButton");
            // Pallet type index 0, then length 120, width 80, height 100 and weight 180.
            Fill(app, 0, "120", "80", "100", "180");
            // "Yes" confirms completing, and the printer name answers the printer choice that
            // follows.
            app.Answer("Yes", "SHIP-LASER-02");
            app.Tap("ContinueButton");
            Assert.IsType<PalletsPage>(app.Screen);
            // The printer choice offered both printers, in this order.
            Assert.Equal(new[] { "SHIP-ZEBRA-01", "SHIP-LASER-02" }, app.Dialogs.Last().Buttons);
            var pallet = ApiServer.Data(app.Api, "live")["Pallets"].AsArray().First(p => Field(p, "DocumentNo") == "PAL000001");
            // The gross weight is the 180 typed, while the net weight of 155 is derived from it
            // rather than typed.
            Assert.Equal(("Closed", "EURO", 180m, 155m), (Field(pallet, "PalletStatus"), Field(pallet, "PalletType"), DecimalField(pallet, "GrossWeight"), DecimalField(pallet, "NetWeight")));
            // Exactly one print is recorded, on the chosen printer, with the logged-in user's
            // name.
            Assert.Equal("SHIP-LASER-02 ANA", string.Join(" | ", Prints(app, 1).Select(p => Field(p, "PrinterName") + " " + Field(p, "Username"))));

            app.Select(List(app), 0);
            // A closed pallet reopened from the list offers no add toolbar item.
            Assert.Null(app.Screen.ToolbarItems.OfType<AddToolbarItem>().FirstOrDefault());
            app.Answer("SHIP-ZEBRA-01");
            app.Tap("ReprintButton");
            // The reprint adds a second print record on the printer answered this time.
            Assert.Equal("SHIP-ZEBRA-01", Field(Prints(app, 2).Last(), "PrinterName"));
        }

        [Fact]
        public void M5_a_print_the_server_refuses_gives_the_error_alert_on_completing_and_on_reprinting()
        {
            using var app = OpenPallet(0);
            // Each printer chosen is taken off the server before the print reaches it.
            var printers = ApiServer.Data(app.Api, "live")["Printers"].AsArray();
            var answer = PlatformHost.Dialog;
            // The original dialog handler still answers; after it picks a printer, that printer is
            // removed from the server data, so the print request that follows is refused.
            PlatformHost.Dialog = r => { var a = answer(r); if (r.Title == "Choose printer") printers.Remove(printers.First(p => Field(p, "PrinterName") == a.Result)); return a; };
            app.Tap("CompleteButton");
            Fill(app, 0, "120", "80", "100", "180");
            app.Answer("Yes", "SHIP-LASER-02");
            app.Tap("ContinueButton");
            Assert.Equal("Error printing the pallet manifest.", app.Dialogs.Last().Message);

            app.Select(List(app), 0);
            app.Answer("SHIP-ZEBRA-01");
            app.Tap("ReprintButton");
            Assert.Equal("Error printing the pallet manifest.", app.Dialogs.Last().Message);
            // No print was recorded; ?? 0 covers a data set that has no Prints key at all.
            Assert.Equal(0, ApiServer.Data(app.Api, "live")["Prints"]?.AsArray().Count ?? 0);
        }

        /// <summary>
        /// Case one leaves the picker unset (-1), case two gives a height of 0, and case three
        /// types a weight of 20; the completing test shows 180 becoming a net weight of 155, so 20
        /// yields a net weight below zero.
        /// </summary>
        [Theory]
        [InlineData(-1, "120", "80", "100", "180", "You must select a pallet type.")]
        [InlineData(0, "120", "80", "0", "180", "Height is required.")]
        [InlineData(0, "120", "80", "100", "20", "Invalid weight.")]
        public void M5_a_missing_type_or_dimension_or_a_net_weight_below_zero_keeps_the_pallet_open(int type, string length, string width, string height, string weight, string message)
        {
            using var app = OpenPallet(0);
            app.Tap("CompleteButton");
            Fill(app, type, length, width, height, weight);
            app.Tap("ContinueButton");
            Assert.Equal(message, app.Dialogs.Last().Message);
            app.Showing<CompletePalletPage>();
            // The server still shows the pallet as Open, so nothing was saved.
            Assert.Equal("Open", Field(ApiServer.Data(app.Api, "live")["Pallets"].AsArray().First(p => Field(p, "DocumentNo") == "PAL000001"), "PalletStatus"));
        }

        [Fact]
        public void M8_search_results_choose_orders_and_quantities_and_add_them_to_the_pallet()
        {
            using var app = OpenOld();
            // The lower-case search "fg-1" still finds both FG items.
            app.Type("searchEntry", "fg-1");
            app.Enter("searchEntry");
            app.Showing<SearchResultsPage>();
            // A row reads as its first label followed by its visible buttons in reverse, so the
            // sales order button comes before the quantity button, e.g. "FG-1000 SO-1001 - 10000
            // 150".
            Assert.Equal(new[] { "FG-1000 SO-1001 - 10000 150", "FG-1001 SO-1001 - 20000 30" }, Rows(app).Select(r => string.Join(" ", All(r).OfType<Label>().Take(1).Select(l => l.Text).Concat(All(r).OfType<Button>().Where(b => b.IsVisible).Select(b => b.Text).Reverse()))));

            var first = Rows(app)[0];
            // The first tap picks "No sales order" and the second picks the SO-1001 line back; the
            // row's other visible button opens this choice.
            app.Answer("No sales order");
            app.Tap(SalesOrderButton(first));
            app.Answer("SO-1001 - 10000");
            app.Tap(SalesOrderButton(first));
            // The row's first button takes the quantity, here 40.
            app.Answer("40");
            app.Tap(All(first).OfType<Button>().First());
            app.Tap("SelectAllButton");
            app.Tap("UnSelectAllButton");
            // Select all followed by unselect all leaves every row's frame in the unselected
            // colour #7F000000.
            Assert.All(Rows(app), r => Assert.Equal(Color.FromHex("#7F000000"), ((Frame)((ViewCell)r).View).BackgroundColor));
            app.Tap("SelectAllButton");
            app.Answer("Yes");
            app.Tap("CompleteButton");
            app.Showing<PalletLinesPageOld>();
            // The 40 is added as a new FG-1000 line next to the existing 50, and FG-1001 is added
            // at its full 30.
            Assert.Equal(new[] { "FG-1000 40", "FG-1000 50", "FG-1001 30" }, Lines(app, "PAL000001").Select(l => Field(l, "ItemNo") + " " + DecimalField(l, "Quantity")).OrderBy(s => s));
            Assert.Equal(3, Rows(app).Count);
        }

        [Fact]
        public void M8_a_quantity_above_the_sales_lines_maximum_is_refused()
        {
            using var app = OpenOld();
            app.Type("searchEntry", "FG-1001");
            app.Enter("searchEntry");
            // 31 is one above the 30 the sales line allows.
            app.Answer("31");
            app.Tap(All(Rows(app)[0]).OfType<Button>().First());
            Assert.Equal("Invalid quantity.", app.Dialogs.Last().Message);
            // After the refusal, the quantity button still shows the 30 it had.
            Assert.Equal("30", All(Rows(app)[0]).OfType<Button>().First().Text);
        }

        [Fact]
        public void M8_lines_the_server_does_not_add_are_reported_and_the_results_stay()
        {
            using var app = OpenOld();
            app.Type("searchEntry", "fg-1");
            app.Enter("searchEntry");
            app.Tap("SelectAllButton");
            // The server stops after the rows are selected, so only the add request fails.
            app.StopServer();
            app.Answer("Yes");
            app.Tap("CompleteButton");
            Assert.Equal("Error adding the item to the pallet.", app.Dialogs.Last().Message);
            // On failure the search results stay on screen rather than going back to the lines
            // page.
            app.Showing<SearchResultsPage>();
        }

        // Logs in as ana and opens pallet `row` of the open manifest SM000001: Shipping > Shipment manifest > Manifests > SM000001.
        static AppDriver OpenPallet(int row)
        {
            var app = new AppDriver().LogIn("ana", "ana123");
            var main = (TabbedPage)app.Page;
            // The second tab of the main tabbed page holds the ShipmentManifest tile; Idle lets
            // the switch complete before the tap.
            main.CurrentPage = main.Children[1];
            app.Idle();
            app.Tap("ShipmentManifest");
            var tabs = (TabbedPage)app.Screen.Parent;
            // The manifests list is the second child of the tabbed page that holds the shipment
            // manifest screen.
            tabs.CurrentPage = tabs.Children[1];
            app.Idle();
            // The manifest row is found by its DocumentNo, so the test does not depend on list
            // order.
            app.Select(List(app), Rows(app).FindIndex(r => Text(r, "DocumentNo") == "SM000001"));
            app.Showing<PalletsPage>();
            app.Select(List(app), row);
            app.Showing<PalletLinesPage>();
            return app;
        }

        // PalletLinesPageOld for PAL000001 of SM000001, opened as a caller would (no screen leads to it).
        static AppDriver OpenOld()
        {
            var app = new AppDriver().LogIn("ana", "ana123");
            // These headers are built in memory and match the PAL000001 and SM000001 records of
            // the server data.
            var pallet = new Shipment_Pallet_Header { DocumentNo = "PAL000001", ManifestID = "SM000001", HeaderType = HeaderType.Pallet, PalletStatus = PalletStatus.Open };
            var manifest = new Shipment_Manifest_Header { DocumentNo = "SM000001", CustomerNo = "C10000", ShipToCode = "STO" };
            // The page is pushed straight onto the navigation stack, and Idle waits for it to
            // load.
            app.Screen.Navigation.PushAsync(new PalletLinesPageOld(pallet, manifest));
            app.Idle();
            app.Showing<PalletLinesPageOld>();
            return app;
        }

        // Chooses the pallet type (index, -1 none) and types the dimensions and weight on CompletePalletPage.
        static void Fill(AppDriver app, int type, params string[] values)
        {
            app.Showing<CompletePalletPage>();
            // A negative index leaves the picker untouched, which keeps it with no type chosen.
            if (type >= 0) All(app.Screen).OfType<Picker>().First().SelectedIndex = type;
            app.Idle();
            // Zip pairs the entries in page order with the values and stops at the shorter of the
            // two, so the values go to length, width, height and weight in turn.
            foreach (var (entry, value) in All(app.Screen).OfType<Entry>().Zip(values)) entry.Text = value;
            app.Idle();
        }

        /// <summary>
        /// The first button of a search-result row is its quantity, so the sales order button is
        /// the first visible one after it.
        /// </summary>
        static Button SalesOrderButton(Cell row) => All(row).OfType<Button>().Skip(1).First(b => b.IsVisible);

        static List<JsonObject> Lines(AppDriver app, string pallet) =>
            ApiServer.Data(app.Api, "live")["PalletLines"].AsArray().Select(l => l.AsObject()).Where(l => Field(l, "PalletID") == pallet).ToList();

        // The recorded prints, once there are `count` (the app does not wait for the print request).
        static List<JsonObject> Prints(AppDriver app, int count)
        {
            // Polls up to 100 times with 50 ms pauses, about 5 seconds in all, until at least
            // count prints are recorded; the Prints key may not exist yet, which counts as 0.
            for (var i = 0; i < 100 && (ApiServer.Data(app.Api, "live")["Prints"]?.AsArray().Count ?? 0) < count; i++) Thread.Sleep(50);
            return ApiServer.Data(app.Api, "live")["Prints"].AsArray().Select(p => p.AsObject()).ToList();
        }

        static string Field(JsonNode n, string p) => n[p]?.ToString();
        static decimal DecimalField(JsonNode n, string p) => n[p].GetValue<decimal>();
        static ListView List(AppDriver app) => All(app.Screen).OfType<ListView>().First();
        static List<Cell> Rows(AppDriver app) => List(app).Rows.ToList();
        /// <summary>
        /// Reads a row's bound property by reflection and gives null when there is no binding
        /// context or no such property.
        /// </summary>
        static string Text(Cell row, string property) => row.BindingContext?.GetType().GetProperty(property)?.GetValue(row.BindingContext)?.ToString();
        /// <summary>
        /// Yields the element itself, then all its logical descendants depth-first.
        /// </summary>
        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(All));
    }
}

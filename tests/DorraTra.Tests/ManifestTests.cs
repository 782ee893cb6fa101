using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.Views;
using DorraTra.Views.ShippingPages.Manifests;
using Xamarin.Forms;
using Xunit;
using PalletCreate = DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Create.Request;
using PalletDelete = DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Delete.Request;

namespace DorraTra.Tests
{
    // M1 overview, M2 open manifests, M3 pallets of a manifest, M6 logistics, M7 pickup (Shipping > Shipment manifest).
    public class ManifestTests
    {
        [Fact]
        public void M1_overview_creates_a_manifest_for_a_ship_to_or_opens_its_open_one()
        {
            using var app = Manifests(0);
            // Each row shows customer, ship-to and outstanding quantity. C30000's ship-to is
            // blank, hence the double space.
            Assert.Equal(new[] { "C10000 GOT 20", "C10000 STO 250", "C20000 BUC 100", "C30000  40" },
                Rows(app).Select(r => $"{Text(r, "SellToCustomerNo")} {Text(r, "ShipToCode")} {Text(r, "OutstandingQuantity")}"));

            // Yes is queued for the dialog the row tap raises.
            app.Answer("Yes");
            app.Select(List(app), 0);
            // The seed holds five manifests, so the new one is SM000006, and the pallets page is
            // titled with its number.
            Assert.Equal("SM000006", app.Showing<PalletsPage>().Title);
            var created = Manifest(app, "SM000006");
            Assert.Equal("C10000 GOT Open ana", $"{Field(created, "CustomerNo")} {Field(created, "ShipToCode")} {Field(created, "ManifestStatus")} {Field(created, "CreatedUsername")}");

            app.Back();
            app.Answer("Yes");
            app.Select(List(app), 1);
            // This row's ship-to already has SM000001 open, so the app asks before opening it. The
            // count of six proves that nothing new was created.
            Assert.Equal("An open manifest already exists for this ship-to. Open it?", app.Dialogs.Last().Message);
            Assert.Equal("SM000001", app.Showing<PalletsPage>().Title);
            Assert.Equal(6, ApiServer.Data(app.Api, "live")["Manifests"].AsArray().Count);
        }

        [Fact]
        public void M1_a_blank_ship_to_only_tells_the_user()
        {
            using var app = Manifests(0);
            app.Select(List(app), 3);
            Assert.Equal(("Info", "The ship-to code is blank."), (app.Dialogs.Last().Title, app.Dialogs.Last().Message));
            app.Showing<OverviewPage>();
            // Five is the seed's count: a blank ship-to creates nothing and leaves the overview
            // showing.
            Assert.Equal(5, ApiServer.Data(app.Api, "live")["Manifests"].AsArray().Count);
        }

        [Fact]
        public void M2_open_tab_opens_a_manifest_edits_its_note_and_creates_one_for_a_chosen_customer()
        {
            using var app = Manifests(0, 1);
            // The Manifests inner tab lists the open manifests, SM000002 before SM000001.
            Assert.Equal(new[] { "SM000002", "SM000001" }, Rows(app).Select(r => Text(r, "DocumentNo")));
            app.Select(List(app), 0);
            Assert.Equal("SM000002", app.Showing<PalletsPage>().Title);
            Assert.Equal(new[] { "PAL000002" }, Rows(app).Select(r => Text(r, "DocumentNo")));
            app.Back();

            // A row's first Button opens EditManifestPage for that manifest, and the note goes
            // into that page's first Entry.
            app.Tap(All(Rows(app)[1]).OfType<Button>().First());
            All(app.Showing<EditManifestPage>()).OfType<Entry>().First().Text = "Dock 5";
            app.Tap("ContinueButton");
            app.Showing<OpenManifestsPage>();
            Assert.Equal("Dock 5", Field(Manifest(app, "SM000001"), "ManifestNote"));

            app.TapToolbar<AddToolbarItem>();
            var picker = All(app.Showing<NewManifestPage>()).OfType<Picker>().First();
            // The customer is picked from the Picker's own ItemsSource by its No_.
            picker.SelectedItem = picker.ItemsSource.Cast<DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania.Customer>().First(c => c.No_ == "C20000");
            app.Answer("Yes");
            app.Tap("ContinueButton");
            // C20000 already has a manifest, so the app asks first. The queued Yes goes ahead and
            // creates SM000006.
            Assert.Equal("A manifest already exists for this customer. Continue anyway?", app.Dialogs.Last().Message);
            Assert.Equal("SM000006", app.Showing<PalletsPage>().Title);
            Assert.Equal("C20000 Open", $"{Field(Manifest(app, "SM000006"), "CustomerNo")} {Field(Manifest(app, "SM000006"), "ManifestStatus")}");
            app.Back();
            // Going back shows the new manifest in the open list.
            Assert.Contains("SM000006", Rows(app).Select(r => Text(r, "DocumentNo")));
        }

        [Fact]
        public void M2_a_second_tap_on_create_while_the_first_is_pending_creates_one_manifest()
        {
            using var app = Manifests(0, 1);
            app.TapToolbar<AddToolbarItem>();
            var picker = All(app.Showing<NewManifestPage>()).OfType<Picker>().First();
            picker.SelectedItem = picker.ItemsSource.Cast<DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania.Customer>().First(c => c.No_ == "C30000");
            var create = app.Find<View>("ContinueButton");
            var tap = create.GestureRecognizers.OfType<TapGestureRecognizer>().First();
            // Both taps are raised before Idle runs any posted continuation, so the second one
            // arrives while the first create is still under way. One pallets page, no alert and
            // six manifests show that only one manifest was made.
            tap.SendTapped(create);
            tap.SendTapped(create);
            app.Idle();
            Assert.Equal("SM000006", app.Showing<PalletsPage>().Title);
            Assert.DoesNotContain(app.Dialogs, d => d.Kind == "Alert");
            Assert.Equal(6, ApiServer.Data(app.Api, "live")["Manifests"].AsArray().Count);
        }

        [Fact]
        public void M3_adds_a_pallet_and_a_box_opens_one_and_completes_a_manifest_whose_pallets_are_closed()
        {
            using var app = OpenManifest("SM000001");
            // The Add toolbar item asks for a type. Pallet and Box are the queued answers, and
            // each new header opens its lines page under the next number.
            app.Answer("Pallet");
            app.TapToolbar<AddToolbarItem>();
            Assert.Equal("PAL000006", app.Showing<PalletLinesPage>().Title);
            app.Back();
            app.Answer("Box");
            app.TapToolbar<AddToolbarItem>();
            Assert.Equal("PAL000007", app.Showing<PalletLinesPage>().Title);
            app.Back();
            Assert.Equal(new[] { "PAL000001 Pallet", "PAL000006 Pallet", "PAL000007 Box" },
                Pallets(app, "SM000001").Select(p => $"{Field(p, "DocumentNo")} {Field(p, "HeaderType")}").OrderBy(p => p));
            Assert.Equal(3, Rows(app).Count);
            // FindIndex finds the existing pallet by its DocumentNo, because the list order is not
            // asserted.
            app.Select(List(app), Rows(app).FindIndex(r => Text(r, "DocumentNo") == "PAL000001"));
            Assert.Equal("PAL000001", app.Showing<PalletLinesPage>().Title);
            app.Back();
            // Two Backs return to the open manifests list, whose first row is SM000002.
            app.Back();

            app.Select(List(app), 0);
            app.Answer("Yes");
            // SM000002's pallets are closed, so completing it after Yes moves it to Logistics and
            // drops it from the open list.
            app.Tap("CompleteButton");
            Assert.Equal("Logistics", Field(Manifest(app, "SM000002"), "ManifestStatus"));
            app.Showing<OpenManifestsPage>();
            Assert.Equal(new[] { "SM000001" }, Rows(app).Select(r => Text(r, "DocumentNo")));
        }

        [Fact]
        public void M3_a_reopened_pallet_keeps_the_manifest_from_being_completed()
        {
            using var app = OpenManifest("SM000002");
            app.Answer("Yes");
            // The first visible button of the pallet row reopens the pallet once Yes is answered.
            app.Tap(All(Rows(app)[0]).OfType<Button>().First(b => b.IsVisible));
            Assert.Equal("Open", Field(Pallets(app, "SM000002")[0], "PalletStatus"));
            app.Tap("CompleteButton");
            // With a pallet open, Complete only shows an alert, and the manifest keeps its seed
            // status, Rejected.
            Assert.Equal(("Cannot complete manifest", "All pallets must be closed first."), (app.Dialogs.Last().Title, app.Dialogs.Last().Message));
            Assert.Equal("Rejected", Field(Manifest(app, "SM000002"), "ManifestStatus"));
        }

        [Fact]
        public void M3_a_pallet_reopened_while_the_server_is_unreachable_gives_the_error_alert()
        {
            using var app = OpenManifest("SM000002");
            app.StopServer();
            app.Answer("Yes");
            app.Tap(All(Rows(app)[0]).OfType<Button>().First(b => b.IsVisible));
            Assert.Equal("Error reopening the pallet.", app.Dialogs.Last().Message);
            // The row's bound header still has PalletStatus Closed, so the failed request leaves
            // the screen unchanged.
            Assert.Equal(PalletStatus.Closed, ((Shipment_Pallet_Header)Rows(app)[0].BindingContext).PalletStatus);
        }

        [Fact]
        public void M3_a_manifest_is_deleted_only_while_it_has_no_pallets()
        {
            using var app = Manifests(0);
            app.Answer("Yes");
            // Row 0 is C10000 GOT, which has no manifest yet, so Yes creates an empty SM000006.
            app.Select(List(app), 0);
            app.Showing<PalletsPage>();
            // Another scanner puts a pallet on it while this one still shows it empty.
            var pallet = Run(() => new PalletCreate(new Shipment_Pallet_Header("ion", "SM000006", HeaderType.Pallet) { Company = "AR" }).GetResponseAsync());
            // The delete now fails because another scanner has put a pallet on the manifest, and
            // the manifest remains.
            app.Answer("Yes");
            app.Tap("DeleteButton");
            Assert.Equal("Error deleting the manifest.", app.Dialogs.Last().Message);
            Assert.NotNull(Manifest(app, "SM000006"));

            // Run sends the request on the thread pool. The test thread has the app's context
            // installed, and only Idle pumps it, so a continuation posted there while GetResult
            // blocks could not run. Once the pallet is removed, the same delete succeeds and
            // returns to the overview.
            Assert.True(Run(() => new PalletDelete(pallet).GetResponseAsync()));
            app.Answer("Yes");
            app.Tap("DeleteButton");
            app.Showing<OverviewPage>();
            Assert.Null(Manifest(app, "SM000006"));
        }

        [Fact]
        public void M6_logistics_tab_opens_a_manifest_read_only_and_edits_its_note()
        {
            using var app = Manifests(1);
            Assert.Equal(new[] { "SM000003" }, Rows(app).Select(r => Text(r, "DocumentNo")));
            app.Select(List(app), 0);
            var pallets = app.Showing<PalletsPage>();
            // Opened from Logistics, the pallets page is read-only: it has no Add item, its
            // BottomBar is hidden and no row button is visible.
            Assert.Empty(pallets.ToolbarItems.OfType<AddToolbarItem>());
            Assert.False(app.Find<StackLayout>("BottomBar").IsVisible);
            Assert.DoesNotContain(All(Rows(app)[0]).OfType<Button>(), b => b.IsVisible);
            app.Back();

            app.Tap(All(Rows(app)[0]).OfType<Button>().First());
            All(app.Showing<EditManifestPage>()).OfType<Entry>().First().Text = "Call carrier";
            app.Tap("ContinueButton");
            app.Showing<LogisticsManifestsPage>();
            Assert.Equal("Call carrier", Field(Manifest(app, "SM000003"), "ManifestNote"));
            // Editing the note returns to the Logistics list and leaves the status unchanged.
            Assert.Equal("Logistics", Field(Manifest(app, "SM000003"), "ManifestStatus"));
        }

        [Fact]
        public void M7_pickup_tab_shows_the_carrier_and_the_pickup_button_closes_the_manifest()
        {
            using var app = Manifests(2);
            // Labels are collected from the whole row tree, so the check does not depend on the
            // row's layout.
            var texts = All(Rows(app)[0]).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Contains("DHL Freight", texts);
            Assert.Contains("DHL-778812", texts);
            Assert.Contains("11/12/2026", texts);

            app.Answer("Yes");
            // The row's first button, confirmed with Yes, closes the manifest under ana's name and
            // records it in PickedUp. The Pickup list is then empty.
            app.Tap(All(Rows(app)[0]).OfType<Button>().First());
            Assert.Empty(Rows(app));
            Assert.Equal("Closed ana", $"{Field(Manifest(app, "SM000004"), "ManifestStatus")} {Field(Manifest(app, "SM000004"), "ManifestStatusUsername")}");
            Assert.Equal("SM000004", Field(ApiServer.Data(app.Api, "live")["PickedUp"][0], "DocumentNo"));
        }

        // Logs in as ana and opens Shipping > Shipment manifest, tab `tab` (0 Shipping, 1 Logistics, 2 Pickup) and, in Shipping, tab `inner` (0 Overview, 1 Manifests).
        static AppDriver Manifests(int tab, int inner = 0)
        {
            var app = new AppDriver().LogIn("ana", "ana123");
            // The cast assumes that the main page is a TabbedPage whose Children[1] holds
            // ShipmentManifest.
            var main = (TabbedPage)app.Page;
            main.CurrentPage = main.Children[1];
            app.Idle();
            app.Tap("ShipmentManifest");
            // Screen is the innermost visible page, so its Parent is the Shipping tab page with
            // Overview and Manifests. That page's Parent holds Shipping, Logistics and Pickup.
            var open = (TabbedPage)app.Screen.Parent;
            var manifests = (TabbedPage)open.Parent;
            manifests.CurrentPage = manifests.Children[tab];
            // Idle after each CurrentPage change lets the newly shown page finish loading before
            // its rows are read.
            app.Idle();
            if (tab == 0) { open.CurrentPage = open.Children[inner]; app.Idle(); }
            return app;
        }

        static AppDriver OpenManifest(string no)
        {
            var app = Manifests(0, 1);
            // The manifest is picked by DocumentNo on the Manifests tab, not by row position.
            app.Select(List(app), Rows(app).FindIndex(r => Text(r, "DocumentNo") == no));
            app.Showing<PalletsPage>();
            return app;
        }

        // A request sent from elsewhere (another scanner), off the app's UI thread.
        static T Run<T>(System.Func<Task<T>> request) => Task.Run(request).GetAwaiter().GetResult();

        /// <summary>
        /// FirstOrDefault gives null for a number that is absent, which the delete test relies on.
        /// </summary>
        static JsonObject Manifest(AppDriver app, string no) =>
            ApiServer.Data(app.Api, "live")["Manifests"].AsArray().Select(m => m.AsObject()).FirstOrDefault(m => Field(m, "DocumentNo") == no);
        static List<JsonObject> Pallets(AppDriver app, string manifest) =>
            ApiServer.Data(app.Api, "live")["Pallets"].AsArray().Select(p => p.AsObject()).Where(p => Field(p, "ManifestID") == manifest).ToList();

        /// <summary>
        /// Gives null when the property is absent or its value is null.
        /// </summary>
        static string Field(JsonNode n, string p) => n[p]?.ToString();
        static ListView List(AppDriver app) => All(app.Screen).OfType<ListView>().First();
        static List<Cell> Rows(AppDriver app) => List(app).Rows.ToList();
        /// <summary>
        /// Reads the named property of the row's bound item by reflection, and gives null if the
        /// item or the property is missing.
        /// </summary>
        static string Text(Cell row, string property) => row.BindingContext?.GetType().GetProperty(property)?.GetValue(row.BindingContext)?.ToString();
        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(All));
    }
}

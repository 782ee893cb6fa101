// Stand-in of the company's API servers: shipping (sales orders, shipment manifests, pallets and their lines, printers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

internal static class ShippingEndpoints
{
    const string Nav = "Data/API/Navision/Endpoints/AlmeviaRomania/", Man = "Data/API/TRO/Endpoints/ShipmentManifestHeader/",
        Pal = "Data/API/TRO/Endpoints/ShipmentPalletHeader/", Line = "Data/API/TRO/Endpoints/ShipmentPalletLine/";

    public static void Map()
    {
        var r = ApiServer.Routes;
        // Outstanding sales by customer and ship-to, for the user's locations.
        r[Nav + "OrdersByShipToCode"] = (db, b) => JsonHelpers.Json(JsonHelpers.Array(OpenLines(db, b.Strings("LocationCodes"))
            .GroupBy(l => (l.Text("SellToCustomerNo"), l.Text("ShipToCode") ?? "")).Select(g =>
            {
                var customer = Customer(db, g.Key.Item1);
                var shipTo = ShipTo(customer, g.Key.Item2);
                return new JsonObject
                {
                    ["SellToCustomerNo"] = g.Key.Item1, ["SellToCustomerName"] = customer.Text("Name"), ["ShipToCode"] = g.Key.Item2,
                    ["ShipToAddress"] = shipTo.Text("Address"), ["ShipToName"] = shipTo.Text("Name"),
                    ["OutstandingQuantity"] = g.Sum(l => l.Decimal("OutstandingQuantity")), ["Lines"] = g.Count(),
                };
            })));
        r[Nav + "Customer/WithSalesOrders"] = (db, b) =>
        {
            var withOrders = OpenLines(db, null).Select(l => l.Text("SellToCustomerNo")).ToHashSet();
            return JsonHelpers.Json(JsonHelpers.Array(db.Rows("Customers").Where(c => withOrders.Contains(c.Text("No_"))).Select(c => { var x = c.Copy(); x.Remove("ShipTos"); return x; })));
        };
        r[Nav + "ShippingManifest/Status"] = (db, b) =>
        {
            var nos = b.Select(p => p.Value).OfType<JsonArray>().FirstOrDefault()?.Select(n => n?.ToString()).ToList() ?? new List<string>();
            return JsonHelpers.Json(JsonHelpers.Array(db.Rows("NavShippingManifests").Where(m => nos.Contains(m.Text("DocumentNo")))));
        };

        // Manifests
        r[Man + "GetNextID"] = (db, b) => JsonHelpers.Json(JsonValue.Create(NextId(db.Rows("Manifests").Select(m => m.Text("DocumentNo")), "SM", 6)));
        r[Man + "Create"] = (db, b) =>
        {
            var m = Arg(b);
            if (m == null || string.IsNullOrEmpty(m.Text("DocumentNo")) || Manifest(db, m.Text("DocumentNo")) != null) return Results.BadRequest();
            m["ManifestStatus"] = "Open"; m["CreatedDateTime"] = JsonHelpers.Now; m["ManifestStatusDateTime"] = JsonHelpers.Now; m["ManifestStatusUsername"] = m.Text("CreatedUsername");
            db.Table("Manifests").Add(m);
            return JsonHelpers.Json(m);
        };
        r[Man + "Update"] = (db, b) => Replace(db, "Manifests", Arg(b));
        r[Man + "Delete"] = (db, b) =>
        {
            var m = Manifest(db, Arg(b)?.Text("DocumentNo"));
            if (m == null || db.Rows("Pallets").Any(p => p.Is("ManifestID", m.Text("DocumentNo")))) return Results.BadRequest();
            db.Table("Manifests").Remove(m);
            return Results.Ok();
        };
        r[Man + "ByStatus/Open"] = (db, b) => ByStatus(db, b.Text("Company"), "Open", "Rejected");
        r[Man + "ByStatus/Logistics"] = (db, b) => ByStatus(db, b.Text("Company"), "Logistics");
        r[Man + "ByStatus/Pickup"] = (db, b) => ByStatus(db, b.Text("Company"), "Pickup");
        // Completing a manifest: every pallet closed and at least one; it goes to logistics.
        r[Man + "CreateInNavAndClose"] = (db, b) =>
        {
            var m = Manifest(db, b.Text("DocumentNo"));
            var pallets = db.Rows("Pallets").Where(p => p.Is("ManifestID", b.Text("DocumentNo"))).ToList();
            if (m == null || !(m.Is("ManifestStatus", "Open") || m.Is("ManifestStatus", "Rejected")) || pallets.Count == 0 || pallets.Any(p => !p.Is("PalletStatus", "Closed"))) return Results.BadRequest();
            m["ManifestStatus"] = "Logistics"; m["ManifestStatusUsername"] = b.Text("Username"); m["ManifestStatusDateTime"] = JsonHelpers.Now;
            return Results.Ok();
        };
        r[Man + "PickedUp"] = (db, b) =>
        {
            var m = Manifest(db, Arg(b)?.Text("DocumentNo"));
            if (m == null) return Results.NotFound();
            db.Table("PickedUp").Add(new JsonObject { ["DocumentNo"] = m.Text("DocumentNo"), ["Username"] = Arg(b).Text("ManifestStatusUsername"), ["DateTime"] = JsonHelpers.Now });
            return Results.Ok();
        };

        // Pallets and boxes of a manifest
        r[Pal + "GetByManifestID"] = (db, b) => JsonHelpers.Json(JsonHelpers.Array(db.Rows("Pallets").Where(p => p.Is("ManifestID", b.Text("ManifestID")))));
        r[Pal + "Create"] = (db, b) =>
        {
            var p = Arg(b);
            if (p == null || Manifest(db, p.Text("ManifestID")) == null) return Results.BadRequest();
            p["DocumentNo"] = NextId(db.Rows("Pallets").Select(x => x.Text("DocumentNo")), "PAL", 6);
            p["PalletStatus"] = "Open"; p["CreatedDateTime"] = JsonHelpers.Now; p["PalletStatusDateTime"] = JsonHelpers.Now; p["PalletStatusUsername"] = p.Text("CreatedUsername");
            db.Table("Pallets").Add(p);
            return JsonHelpers.Json(p);
        };
        r[Pal + "Update"] = (db, b) => Replace(db, "Pallets", Arg(b));
        r[Pal + "Delete"] = (db, b) =>
        {
            var p = db.Rows("Pallets").FirstOrDefault(x => x.Is("DocumentNo", Arg(b)?.Text("DocumentNo")));
            if (p == null || db.Rows("PalletLines").Any(l => l.Is("PalletID", p.Text("DocumentNo")))) return Results.BadRequest();
            db.Table("Pallets").Remove(p);
            return Results.Ok();
        };
        r[Pal + "Print"] = (db, b) =>
        {
            var p = db.Rows("Pallets").FirstOrDefault(x => x.Is("DocumentNo", Arg(b)?.Text("DocumentNo")));
            if (p == null || !db.Rows("Printers").Any(x => x.Is("PrinterName", b.Text("PrinterName")))) return Results.BadRequest();
            db.Table("Prints").Add(new JsonObject { ["PalletID"] = p.Text("DocumentNo"), ["ManifestID"] = p.Text("ManifestID"), ["PrinterName"] = b.Text("PrinterName"), ["Username"] = b.Text("Username"), ["DateTime"] = JsonHelpers.Now });
            return Results.Ok();
        };
        r["Data/API/TRO/Endpoints/Printer/GetActive"] = (db, b) => JsonHelpers.Json(JsonHelpers.Array(db.Rows("Printers").Where(p => p.Bool("Active"))));

        // Lines of a pallet or box
        r[Line + "GetByPalletID"] = (db, b) => JsonHelpers.Json(JsonHelpers.Array(db.Rows("PalletLines").Where(l => l.Is("PalletID", b.Text("PalletID")))));
        r[Line + "Create"] = (db, b) =>
        {
            var l = Arg(b);
            var pallet = db.Rows("Pallets").FirstOrDefault(p => p.Is("DocumentNo", l?.Text("PalletID")));
            var sales = SalesLine(db, l?.Text("SalesOrderNo"), l?.Text("SalesOrderLineNo"));
            if (pallet == null || !pallet.Is("PalletStatus", "Open") || l.Decimal("Quantity") <= 0 || (sales != null && l.Decimal("Quantity") > CanAdd(db, sales))) return Results.BadRequest();
            l["RecordID"] = db.Rows("PalletLines").Select(x => x.Int("RecordID")).DefaultIfEmpty(0).Max() + 1;
            db.Table("PalletLines").Add(l);
            return JsonHelpers.Json(l);
        };
        r[Line + "Delete"] = (db, b) =>
        {
            var l = db.Rows("PalletLines").FirstOrDefault(x => x.Int("RecordID") == Arg(b)?.Int("RecordID"));
            if (l == null) return Results.NotFound();
            db.Table("PalletLines").Remove(l);
            return Results.Ok();
        };
        // Search page: a lot (by pallet or lot number) or items (by number or description), each with the customer's sales lines it can go to.
        r[Line + "Query"] = (db, b) =>
        {
            var q = b.Obj("SearchQuery");
            var text = (q.Text("QueryString") ?? "").Trim();
            var lines = OpenLines(db, null).Where(l => l.Is("SellToCustomerNo", q.Text("CustomerNo"))).ToList();
            JsonArray Infos(string itemNo) => JsonHelpers.Array(lines.Where(l => l.Is("No_", itemNo)).Select(l => new JsonObject
            {
                ["SalesOrderNo"] = l.Text("DocumentNo_"), ["SalesOrderLineNo"] = l.Int("LineNo_"), ["ShipToCode"] = l.Text("ShipToCode"), ["AvailableToAddQuantity"] = CanAdd(db, l),
            }));
            var lot = db.Rows("Lots").FirstOrDefault(l => text.Length > 0 && (l.Is("DocumentNo", text) || l.Is("LotNo", text)));
            if (lot != null)
                return JsonHelpers.Json(new JsonObject
                {
                    ["SearchQueryResponseType"] = "Lot",
                    ["SearchQueryResults"] = JsonHelpers.Array((lot["Lines"] as JsonArray ?? new JsonArray()).Select(x => new JsonObject
                    {
                        ["ItemNo"] = x.Text("ItemNo"), ["Description"] = lot.Text("Description"), ["ProdOrderNumber"] = x.Text("ProdOrder"),
                        ["ProdOrderHasSalesOrder"] = lines.Any(l => l.Is("ProdOrderNo", x.Text("ProdOrder")) && x.Text("ProdOrder") != ""),
                        ["LotNumber"] = lot.Text("LotNo"), ["LotQuantity"] = x.Decimal("Quantity"), ["SalesInfos"] = Infos(x.Text("ItemNo")),
                    })),
                });
            var items = db.Rows("Items").Where(i => i.Is("No_", text)).ToList();
            if (items.Count == 0 && text.Length > 0) items = db.Rows("Items").Where(i => (i.Text("No_") + " " + i.Text("Description")).Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
            return JsonHelpers.Json(new JsonObject
            {
                ["SearchQueryResponseType"] = "Item",
                ["SearchQueryResults"] = JsonHelpers.Array(items.Select(i => new JsonObject { ["ItemNo"] = i.Text("No_"), ["Description"] = i.Text("Description"), ["SalesInfos"] = Infos(i.Text("No_")) })),
            });
        };
        // What each open sales line of the customer and ship-to still lets add.
        r[Line + "OutstandingSalesLines"] = (db, b) =>
        {
            var text = b.Text("SearchText") ?? "";
            return JsonHelpers.Json(JsonHelpers.Array(OpenLines(db, b.Strings("LocationCodes"))
                .Where(l => l.Is("SellToCustomerNo", b.Text("CustomerNo")) && l.Is("ShipToCode", b.Text("ShipToCode")))
                .Where(l => text == "" || new[] { "No_", "Description", "DocumentNo_", "LotNo", "CustomerItemNo", "CustomerOrderNo" }.Any(f => (l.Text(f) ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)))
                .Select(l =>
                {
                    var x = l.Copy();
                    x["QuantityOnPallets"] = OnPallets(db, l);
                    x["QuantityLeftOnSalesLine"] = l.Decimal("OutstandingQuantity") - OnPallets(db, l);
                    x["QuantityAvailableOnHand"] = OnHand(db, l);
                    x["QuantityCanAdd"] = CanAdd(db, l);
                    x["NoQuantity"] = CanAdd(db, l) <= 0;
                    return x;
                })));
        };
    }

    // The one object a request carries (a manifest, pallet or line), whatever the request names it.
    static JsonObject Arg(JsonObject b) => b.Select(p => p.Value).OfType<JsonObject>().FirstOrDefault()?.Copy();

    static string NextId(IEnumerable<string> ids, string prefix, int digits) =>
        prefix + (ids.Where(i => i != null && i.StartsWith(prefix)).Select(i => int.TryParse(i.Substring(prefix.Length), out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString().PadLeft(digits, '0');

    static JsonObject Manifest(Db db, string no) => db.Rows("Manifests").FirstOrDefault(m => m.Is("DocumentNo", no));
    static JsonObject Customer(Db db, string no) => db.Rows("Customers").FirstOrDefault(c => c.Is("No_", no)) ?? new JsonObject();
    static JsonObject ShipTo(JsonObject customer, string code) => (customer["ShipTos"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(s => s.Is("Code", code)) ?? new JsonObject();
    static JsonObject SalesLine(Db db, string no, string lineNo) => db.Rows("SalesLines").FirstOrDefault(l => l.Is("DocumentNo_", no) && l.Is("LineNo_", lineNo));

    static IResult ByStatus(Db db, string company, params string[] statuses) =>
        JsonHelpers.Json(JsonHelpers.Array(db.Rows("Manifests").Where(m => (string.IsNullOrEmpty(company) || m.Is("Company", company)) && statuses.Any(s => m.Is("ManifestStatus", s)))));

    // Replaces the row with the same DocumentNo by the one sent and answers it.
    static IResult Replace(Db db, string table, JsonObject row)
    {
        var old = db.Rows(table).FirstOrDefault(x => x.Is("DocumentNo", row?.Text("DocumentNo")));
        if (old == null) return Results.NotFound();
        var t = db.Table(table);
        t[t.IndexOf(old)] = row;
        return JsonHelpers.Json(row);
    }

    static IEnumerable<JsonObject> OpenLines(Db db, List<string> locations) =>
        db.Rows("SalesLines").Where(l => l.Decimal("OutstandingQuantity") > 0 && (locations == null || locations.Contains(l.Text("LocationCode"), StringComparer.OrdinalIgnoreCase)));

    // Quantities held on pallets of manifests not yet closed (a closed manifest is shipped and no longer outstanding).
    static IEnumerable<JsonObject> Held(Db db)
    {
        var closed = db.Rows("Manifests").Where(m => m.Is("ManifestStatus", "Closed")).Select(m => m.Text("DocumentNo")).ToHashSet();
        return db.Rows("PalletLines").Where(l => !closed.Contains(l.Text("ManifestID")));
    }
    static decimal OnPallets(Db db, JsonObject sales) => Held(db).Where(p => p.Is("SalesOrderNo", sales.Text("DocumentNo_")) && p.Is("SalesOrderLineNo", sales.Text("LineNo_"))).Sum(p => p.Decimal("Quantity"));
    // Stock of the item at the sales line's location, less what pallets already hold of it from there.
    static decimal OnHand(Db db, JsonObject sales) =>
        db.Rows("Stock").Where(s => s.Is("ItemNo", sales.Text("No_")) && s.Is("Location", sales.Text("LocationCode"))).Sum(s => s.Decimal("Quantity"))
        - Held(db).Where(p => p.Is("ItemNo", sales.Text("No_")) && SalesLine(db, p.Text("SalesOrderNo"), p.Text("SalesOrderLineNo")).Is("LocationCode", sales.Text("LocationCode"))).Sum(p => p.Decimal("Quantity"));
    static decimal CanAdd(Db db, JsonObject sales) => Math.Max(0, Math.Min(sales.Decimal("OutstandingQuantity") - OnPallets(db, sales), OnHand(db, sales)));
}

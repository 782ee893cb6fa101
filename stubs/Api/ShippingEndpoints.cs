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
        r[Nav + "OrdersByShipToCode"] = (db, b) => J.Json(J.Array(OpenLines(db, b.Strings("LocationCodes"))
            .GroupBy(l => (l.S("SellToCustomerNo"), l.S("ShipToCode") ?? "")).Select(g =>
            {
                var customer = Customer(db, g.Key.Item1);
                var shipTo = ShipTo(customer, g.Key.Item2);
                return (JsonNode)new JsonObject
                {
                    ["SellToCustomerNo"] = g.Key.Item1, ["SellToCustomerName"] = customer.S("Name"), ["ShipToCode"] = g.Key.Item2,
                    ["ShipToAddress"] = shipTo.S("Address"), ["ShipToName"] = shipTo.S("Name"),
                    ["OutstandingQuantity"] = g.Sum(l => l.D("OutstandingQuantity")), ["Lines"] = g.Count(),
                };
            })));
        r[Nav + "Customer/WithSalesOrders"] = (db, b) =>
        {
            var withOrders = OpenLines(db, null).Select(l => l.S("SellToCustomerNo")).ToHashSet();
            return J.Json(J.Array(db.Rows("Customers").Where(c => withOrders.Contains(c.S("No_"))).Select(c => { var x = c.Copy(); x.Remove("ShipTos"); return (JsonNode)x; })));
        };
        r[Nav + "ShippingManifest/Status"] = (db, b) =>
        {
            var nos = b.Select(p => p.Value).OfType<JsonArray>().FirstOrDefault()?.Select(n => n?.ToString()).ToList() ?? new List<string>();
            return J.Json(J.Array(db.Rows("NavShippingManifests").Where(m => nos.Contains(m.S("DocumentNo")))));
        };

        // Manifests
        r[Man + "GetNextID"] = (db, b) => J.Json(JsonValue.Create(NextId(db.Rows("Manifests").Select(m => m.S("DocumentNo")), "SM", 6)));
        r[Man + "Create"] = (db, b) =>
        {
            var m = Arg(b);
            if (m == null || string.IsNullOrEmpty(m.S("DocumentNo")) || Manifest(db, m.S("DocumentNo")) != null) return Results.BadRequest();
            m["ManifestStatus"] = "Open"; m["CreatedDateTime"] = J.Now; m["ManifestStatusDateTime"] = J.Now; m["ManifestStatusUsername"] = m.S("CreatedUsername");
            db.Table("Manifests").Add(m);
            return J.Json(m);
        };
        r[Man + "Update"] = (db, b) => Replace(db, "Manifests", Arg(b));
        r[Man + "Delete"] = (db, b) =>
        {
            var m = Manifest(db, Arg(b)?.S("DocumentNo"));
            if (m == null || db.Rows("Pallets").Any(p => p.Is("ManifestID", m.S("DocumentNo")))) return Results.BadRequest();
            db.Table("Manifests").Remove(m);
            return Results.Ok();
        };
        r[Man + "ByStatus/Open"] = (db, b) => ByStatus(db, b.S("Company"), "Open", "Rejected");
        r[Man + "ByStatus/Logistics"] = (db, b) => ByStatus(db, b.S("Company"), "Logistics");
        r[Man + "ByStatus/Pickup"] = (db, b) => ByStatus(db, b.S("Company"), "Pickup");
        // Completing a manifest: every pallet closed and at least one; it goes to logistics.
        r[Man + "CreateInNavAndClose"] = (db, b) =>
        {
            var m = Manifest(db, b.S("DocumentNo"));
            var pallets = db.Rows("Pallets").Where(p => p.Is("ManifestID", b.S("DocumentNo"))).ToList();
            if (m == null || !(m.Is("ManifestStatus", "Open") || m.Is("ManifestStatus", "Rejected")) || pallets.Count == 0 || pallets.Any(p => !p.Is("PalletStatus", "Closed"))) return Results.BadRequest();
            m["ManifestStatus"] = "Logistics"; m["ManifestStatusUsername"] = b.S("Username"); m["ManifestStatusDateTime"] = J.Now;
            return Results.Ok();
        };
        r[Man + "PickedUp"] = (db, b) =>
        {
            var m = Manifest(db, Arg(b)?.S("DocumentNo"));
            if (m == null) return Results.NotFound();
            db.Table("PickedUp").Add(new JsonObject { ["DocumentNo"] = m.S("DocumentNo"), ["Username"] = Arg(b).S("ManifestStatusUsername"), ["DateTime"] = J.Now });
            return Results.Ok();
        };

        // Pallets and boxes of a manifest
        r[Pal + "GetByManifestID"] = (db, b) => J.Json(J.Array(db.Rows("Pallets").Where(p => p.Is("ManifestID", b.S("ManifestID")))));
        r[Pal + "Create"] = (db, b) =>
        {
            var p = Arg(b);
            if (p == null || Manifest(db, p.S("ManifestID")) == null) return Results.BadRequest();
            p["DocumentNo"] = NextId(db.Rows("Pallets").Select(x => x.S("DocumentNo")), "PAL", 6);
            p["PalletStatus"] = "Open"; p["CreatedDateTime"] = J.Now; p["PalletStatusDateTime"] = J.Now; p["PalletStatusUsername"] = p.S("CreatedUsername");
            db.Table("Pallets").Add(p);
            return J.Json(p);
        };
        r[Pal + "Update"] = (db, b) => Replace(db, "Pallets", Arg(b));
        r[Pal + "Delete"] = (db, b) =>
        {
            var p = db.Rows("Pallets").FirstOrDefault(x => x.Is("DocumentNo", Arg(b)?.S("DocumentNo")));
            if (p == null || db.Rows("PalletLines").Any(l => l.Is("PalletID", p.S("DocumentNo")))) return Results.BadRequest();
            db.Table("Pallets").Remove(p);
            return Results.Ok();
        };
        r[Pal + "Print"] = (db, b) =>
        {
            var p = db.Rows("Pallets").FirstOrDefault(x => x.Is("DocumentNo", Arg(b)?.S("DocumentNo")));
            if (p == null || !db.Rows("Printers").Any(x => x.Is("PrinterName", b.S("PrinterName")))) return Results.BadRequest();
            db.Table("Prints").Add(new JsonObject { ["PalletID"] = p.S("DocumentNo"), ["ManifestID"] = p.S("ManifestID"), ["PrinterName"] = b.S("PrinterName"), ["Username"] = b.S("Username"), ["DateTime"] = J.Now });
            return Results.Ok();
        };
        r["Data/API/TRO/Endpoints/Printer/GetActive"] = (db, b) => J.Json(J.Array(db.Rows("Printers").Where(p => p.B("Active"))));

        // Lines of a pallet or box
        r[Line + "GetByPalletID"] = (db, b) => J.Json(J.Array(db.Rows("PalletLines").Where(l => l.Is("PalletID", b.S("PalletID")))));
        r[Line + "Create"] = (db, b) =>
        {
            var l = Arg(b);
            var pallet = db.Rows("Pallets").FirstOrDefault(p => p.Is("DocumentNo", l?.S("PalletID")));
            var sales = SalesLine(db, l?.S("SalesOrderNo"), l?.S("SalesOrderLineNo"));
            if (pallet == null || !pallet.Is("PalletStatus", "Open") || l.D("Quantity") <= 0 || (sales != null && l.D("Quantity") > CanAdd(db, sales))) return Results.BadRequest();
            l["RecordID"] = db.Rows("PalletLines").Select(x => x.I("RecordID")).DefaultIfEmpty(0).Max() + 1;
            db.Table("PalletLines").Add(l);
            return J.Json(l);
        };
        r[Line + "Delete"] = (db, b) =>
        {
            var l = db.Rows("PalletLines").FirstOrDefault(x => x.I("RecordID") == Arg(b)?.I("RecordID"));
            if (l == null) return Results.NotFound();
            db.Table("PalletLines").Remove(l);
            return Results.Ok();
        };
        // Search page: a lot (by pallet or lot number) or items (by number or description), each with the customer's sales lines it can go to.
        r[Line + "Query"] = (db, b) =>
        {
            var q = b.Obj("SearchQuery");
            var text = (q.S("QueryString") ?? "").Trim();
            var lines = OpenLines(db, null).Where(l => l.Is("SellToCustomerNo", q.S("CustomerNo"))).ToList();
            JsonArray Infos(string itemNo) => J.Array(lines.Where(l => l.Is("No_", itemNo)).Select(l => (JsonNode)new JsonObject
            {
                ["SalesOrderNo"] = l.S("DocumentNo_"), ["SalesOrderLineNo"] = l.I("LineNo_"), ["ShipToCode"] = l.S("ShipToCode"), ["AvailableToAddQuantity"] = CanAdd(db, l),
            }));
            var lot = db.Rows("Lots").FirstOrDefault(l => text.Length > 0 && (l.Is("DocumentNo", text) || l.Is("LotNo", text)));
            if (lot != null)
                return J.Json(new JsonObject
                {
                    ["SearchQueryResponseType"] = "Lot",
                    ["SearchQueryResults"] = J.Array((lot["Lines"] as JsonArray ?? new JsonArray()).Select(x => (JsonNode)new JsonObject
                    {
                        ["ItemNo"] = x.S("ItemNo"), ["Description"] = lot.S("Description"), ["ProdOrderNumber"] = x.S("ProdOrder"),
                        ["ProdOrderHasSalesOrder"] = lines.Any(l => l.Is("ProdOrderNo", x.S("ProdOrder")) && x.S("ProdOrder") != ""),
                        ["LotNumber"] = lot.S("LotNo"), ["LotQuantity"] = x.D("Quantity"), ["SalesInfos"] = Infos(x.S("ItemNo")),
                    })),
                });
            var items = db.Rows("Items").Where(i => i.Is("No_", text)).ToList();
            if (items.Count == 0 && text.Length > 0) items = db.Rows("Items").Where(i => (i.S("No_") + " " + i.S("Description")).Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
            return J.Json(new JsonObject
            {
                ["SearchQueryResponseType"] = "Item",
                ["SearchQueryResults"] = J.Array(items.Select(i => (JsonNode)new JsonObject { ["ItemNo"] = i.S("No_"), ["Description"] = i.S("Description"), ["SalesInfos"] = Infos(i.S("No_")) })),
            });
        };
        // What each open sales line of the customer and ship-to still lets add.
        r[Line + "OutstandingSalesLines"] = (db, b) =>
        {
            var text = b.S("SearchText") ?? "";
            return J.Json(J.Array(OpenLines(db, b.Strings("LocationCodes"))
                .Where(l => l.Is("SellToCustomerNo", b.S("CustomerNo")) && l.Is("ShipToCode", b.S("ShipToCode")))
                .Where(l => text == "" || new[] { "No_", "Description", "DocumentNo_", "LotNo", "CustomerItemNo", "CustomerOrderNo" }.Any(f => (l.S(f) ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)))
                .Select(l =>
                {
                    var x = l.Copy();
                    x["QuantityOnPallets"] = OnPallets(db, l);
                    x["QuantityLeftOnSalesLine"] = l.D("OutstandingQuantity") - OnPallets(db, l);
                    x["QuantityAvailableOnHand"] = OnHand(db, l);
                    x["QuantityCanAdd"] = CanAdd(db, l);
                    x["NoQuantity"] = CanAdd(db, l) <= 0;
                    return (JsonNode)x;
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
        J.Json(J.Array(db.Rows("Manifests").Where(m => (string.IsNullOrEmpty(company) || m.Is("Company", company)) && statuses.Any(s => m.Is("ManifestStatus", s)))));

    // Replaces the row with the same DocumentNo by the one sent and answers it.
    static IResult Replace(Db db, string table, JsonObject row)
    {
        var old = db.Rows(table).FirstOrDefault(x => x.Is("DocumentNo", row?.S("DocumentNo")));
        if (old == null) return Results.NotFound();
        var t = db.Table(table);
        t[t.IndexOf(old)] = row;
        return J.Json(row);
    }

    static IEnumerable<JsonObject> OpenLines(Db db, List<string> locations) =>
        db.Rows("SalesLines").Where(l => l.D("OutstandingQuantity") > 0 && (locations == null || locations.Contains(l.S("LocationCode"), StringComparer.OrdinalIgnoreCase)));

    // Quantities held on pallets of manifests not yet closed (a closed manifest is shipped and no longer outstanding).
    static IEnumerable<JsonObject> Held(Db db)
    {
        var closed = db.Rows("Manifests").Where(m => m.Is("ManifestStatus", "Closed")).Select(m => m.S("DocumentNo")).ToHashSet();
        return db.Rows("PalletLines").Where(l => !closed.Contains(l.S("ManifestID")));
    }
    static decimal OnPallets(Db db, JsonObject sales) => Held(db).Where(p => p.Is("SalesOrderNo", sales.S("DocumentNo_")) && p.Is("SalesOrderLineNo", sales.S("LineNo_"))).Sum(p => p.D("Quantity"));
    // Stock of the item at the sales line's location, less what pallets already hold of it from there.
    static decimal OnHand(Db db, JsonObject sales) =>
        db.Rows("Stock").Where(s => s.Is("ItemNo", sales.S("No_")) && s.Is("Location", sales.S("LocationCode"))).Sum(s => s.D("Quantity"))
        - Held(db).Where(p => p.Is("ItemNo", sales.S("No_")) && SalesLine(db, p.S("SalesOrderNo"), p.S("SalesOrderLineNo")).Is("LocationCode", sales.S("LocationCode"))).Sum(p => p.D("Quantity"));
    static decimal CanAdd(Db db, JsonObject sales) => Math.Max(0, Math.Min(sales.D("OutstandingQuantity") - OnPallets(db, sales), OnHand(db, sales)));
}

// Stand-in of the company's API servers: warehouse (Navision items, item images, WELVAVEX lots).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

internal static class WarehouseEndpoints
{
    const string Nav = "Data/API/Navision/AlmeviaRomania/Items/", NavE = "Data/API/Navision/Endpoints/AlmeviaRomania/Items/", Wel = "Data/API/WELVAVEX/Endpoints/";

    public static void Map()
    {
        var r = ApiServer.Routes;
        // Items: an exact number gives that item, otherwise every item whose number or description holds the text.
        r[Nav + "Search"] = (db, b) =>
        {
            var text = (b.Text("SearchText") ?? "").Trim();
            var items = db.Rows("Items");
            var hits = items.Where(i => i.Is("No_", text)).ToList();
            if (hits.Count == 0 && text.Length > 0) hits = items.Where(i => Has(i.Text("No_"), text) || Has(i.Text("Description"), text)).ToList();
            return JsonHelpers.Json(JsonHelpers.Array(hits.Select(i => Item(db, i))));
        };
        r[Nav + "Inventory"] = (db, b) => JsonHelpers.Json(new JsonObject
        {
            ["ItemNo"] = b.Text("ItemNo"),
            ["QtyLocations"] = JsonHelpers.Array(db.Rows("Stock").Where(s => s.Is("ItemNo", b.Text("ItemNo")) && s.Decimal("Quantity") != 0)
                .GroupBy(s => s.Text("Location")).Select(g => new JsonObject { ["Location"] = g.Key, ["Quantity"] = g.Sum(s => s.Decimal("Quantity")) })),
        });
        // Where used: the items whose production BOM has the item as a component.
        r[NavE + "WhereUsed"] = (db, b) =>
        {
            var boms = db.Rows("BomLines").Where(l => l.Is("No_", b.Text("ItemNo"))).Select(l => l.Text("ProductionBOMNo_")).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return JsonHelpers.Json(JsonHelpers.Array(db.Rows("Items").Where(i => boms.Contains(i.Text("ProductionBomNo_") ?? "")).Select(i => Item(db, i))));
        };
        r[NavE + "BomComponents"] = (db, b) => JsonHelpers.Json(JsonHelpers.Array(db.Rows("BomLines").Where(l => l.Is("ProductionBOMNo_", b.Text("ProductionBomNo")))));

        // Images: stored per database, served back by GET {base}/Files/{name}.
        r["Data/API/Image/Get"] = (db, b) => JsonHelpers.Json(JsonValue.Create(ImageUrl(db, b.Text("ItemNo"))));
        r["Data/API/Image/Post"] = (db, b) =>
        {
            if (string.IsNullOrEmpty(b.Text("FileName")) || b.Text("Image") == null) return Results.BadRequest();
            db.Files[b.Text("FileName")] = Convert.FromBase64String(b.Text("Image"));
            return Results.Ok();
        };
        r["Data/API/Image/Delete"] = (db, b) => db.Files.Remove(b.Text("FileName") ?? "") ? Results.Ok() : Results.NotFound();

        // Lots (production and packing pallets): looked up by pallet, lot or item number.
        r[Wel + "Lots/GetLotHeaders"] = (db, b) =>
        {
            var text = (b.Text("SearchText") ?? "").Trim();
            return JsonHelpers.Json(JsonHelpers.Array(db.Rows("Lots").Where(l => text.Length > 0 && (l.Is("DocumentNo", text) || l.Is("LotNo", text) || l.Is("ItemNo", text))).Select(Header)));
        };
        r[Wel + "Lots/GetLotLines"] = (db, b) => JsonHelpers.Json(JsonHelpers.Array(Lines(db, b.Text("DocumentNo"))));
        r[Wel + "ProdOrderPalletHeader/GetNeedMoved"] = (db, b) => JsonHelpers.Json(JsonHelpers.Array(NeedMoved(db).Where(l => l.Is("LotType", "PROD") && At(l, b.Text("Location"), b.Text("Bin"))).Select(View)));
        r[Wel + "PackOrderPalletHeader/GetNeedMoved"] = (db, b) => JsonHelpers.Json(JsonHelpers.Array(NeedMoved(db).Where(l => l.Is("LotType", "PACK") && At(l, b.Text("Location"), b.Text("Bin"))).Select(View)));
        r[Wel + "OtherLots/GetNeedMoved"] = (db, b) =>
        {
            var excluded = (b["LocationBinsToExclude"] as JsonArray ?? b.Select(p => p.Value).OfType<JsonArray>().FirstOrDefault() ?? new JsonArray()).ToList();
            return JsonHelpers.Json(JsonHelpers.Array(NeedMoved(db).Where(l => !excluded.Any(x => At(l, x.Text("Location"), x.Text("Bin")))).Select(View)));
        };
        foreach (var (kind, type) in new[] { ("ProdOrderPalletHeader", "PROD"), ("PackOrderPalletHeader", "PACK") })
        {
            r[Wel + kind + "/GetByFilter"] = (db, b) => JsonHelpers.Json(JsonHelpers.Array(db.Rows("Lots").Where(l => l.Is("LotType", type) && l.Is("DocumentNo", b.Text("DocumentNo"))).Select(Header)));
            r[Wel + kind + "/Update"] = (db, b) =>
            {
                var lot = db.Rows("Lots").FirstOrDefault(l => l.Is("LotType", type) && l.Is("DocumentNo", b.Text("DocumentNo")));
                var h = b.Select(p => p.Value).OfType<JsonObject>().FirstOrDefault();
                if (lot == null || h == null) return Results.NotFound();
                foreach (var f in new[] { "CurrentLocation", "CurrentBin", "LastMovedUsername", "LastMovedDateTime" }) lot[f] = h[f]?.DeepClone();
                return Results.Ok();
            };
        }
    }

    static bool Has(string s, string part) => s != null && s.Contains(part, StringComparison.OrdinalIgnoreCase);

    // An item as the app gets it: the seed row with its bulk code details (null when it has none).
    static JsonObject Item(Db db, JsonObject i)
    {
        var item = i.Copy();
        item["BulkCodeDetails"] = db.Rows("BulkCodes").FirstOrDefault(c => c.Is("Code", i.Text("BulkCode")) && !string.IsNullOrEmpty(c.Text("Code")))?.Copy();
        return item;
    }

    static string ImageUrl(Db db, string itemNo) => db.Files.ContainsKey(itemNo + ".jpg") ? db.BaseUrl + "/Files/" + itemNo + ".jpg" : "";

    // A lot needs moving while it sits at a location without a bin.
    static IEnumerable<JsonObject> NeedMoved(Db db) => db.Rows("Lots").Where(l => string.IsNullOrEmpty(l.Text("CurrentBin")));
    static bool At(JsonObject lot, string location, string bin) => lot.Is("CurrentLocation", location) && lot.Is("CurrentBin", bin);

    static string LocationBin(JsonObject lot) => lot.Text("CurrentLocation") + (string.IsNullOrEmpty(lot.Text("CurrentBin")) ? "" : " / " + lot.Text("CurrentBin"));
    static JsonObject Header(JsonObject lot)
    {
        var h = lot.Copy();
        h.Remove("Lines");
        h["LocationBin"] = LocationBin(lot);
        h["ProdOrder"] = (lot["Lines"] as JsonArray)?.FirstOrDefault().Text("ProdOrder");
        return h;
    }
    static JsonNode View(JsonObject lot) => new JsonObject
    {
        ["DocumentNo"] = lot.Text("DocumentNo"), ["LotType"] = lot.Text("LotType"), ["ItemNo"] = lot.Text("ItemNo"), ["Description"] = lot.Text("Description"), ["Quantity"] = lot.Decimal("Quantity"),
        ["Cartridges"] = lot.Decimal("Cartridges"), ["DateTime"] = lot.Text("CreatedDateTime"), ["LocationBin"] = LocationBin(lot), ["CurrentLocation"] = lot.Text("CurrentLocation"), ["CurrentBin"] = lot.Text("CurrentBin"),
    };
    static IEnumerable<JsonNode> Lines(Db db, string documentNo)
    {
        var lot = db.Rows("Lots").FirstOrDefault(l => l.Is("DocumentNo", documentNo));
        if (lot == null) return Enumerable.Empty<JsonNode>();
        return (lot["Lines"] as JsonArray ?? new JsonArray()).Select(l =>
        {
            var line = l.Copy();
            line["PalletID"] = lot.Text("DocumentNo"); line["LotType"] = lot.Text("LotType");
            line["CurrentLocation"] = lot.Text("CurrentLocation"); line["CurrentBin"] = lot.Text("CurrentBin");
            return line;
        });
    }
}

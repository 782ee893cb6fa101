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
            var text = (b.S("SearchText") ?? "").Trim();
            var items = db.Rows("Items");
            var hits = items.Where(i => i.Is("No_", text)).ToList();
            if (hits.Count == 0 && text.Length > 0) hits = items.Where(i => Has(i.S("No_"), text) || Has(i.S("Description"), text)).ToList();
            return J.Json(J.Array(hits.Select(i => Item(db, i))));
        };
        r[Nav + "Inventory"] = (db, b) => J.Json(new JsonObject
        {
            ["ItemNo"] = b.S("ItemNo"),
            ["QtyLocations"] = J.Array(db.Rows("Stock").Where(s => s.Is("ItemNo", b.S("ItemNo")) && s.D("Quantity") != 0)
                .GroupBy(s => s.S("Location")).Select(g => (JsonNode)new JsonObject { ["Location"] = g.Key, ["Quantity"] = g.Sum(s => s.D("Quantity")) })),
        });
        // Where used: the items whose production BOM has the item as a component.
        r[NavE + "WhereUsed"] = (db, b) =>
        {
            var boms = db.Rows("BomLines").Where(l => l.Is("No_", b.S("ItemNo"))).Select(l => l.S("ProductionBOMNo_")).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return J.Json(J.Array(db.Rows("Items").Where(i => boms.Contains(i.S("ProductionBomNo_") ?? "")).Select(i => Item(db, i))));
        };
        r[NavE + "BomComponents"] = (db, b) => J.Json(J.Array(db.Rows("BomLines").Where(l => l.Is("ProductionBOMNo_", b.S("ProductionBomNo")))));

        // Images: stored per database, served back by GET {base}/Files/{name}.
        r["Data/API/Image/Get"] = (db, b) => J.Json(JsonValue.Create(ImageUrl(db, b.S("ItemNo"))));
        r["Data/API/Image/Post"] = (db, b) =>
        {
            if (string.IsNullOrEmpty(b.S("FileName")) || b.S("Image") == null) return Results.BadRequest();
            db.Files[b.S("FileName")] = Convert.FromBase64String(b.S("Image"));
            return Results.Ok();
        };
        r["Data/API/Image/Delete"] = (db, b) => db.Files.Remove(b.S("FileName") ?? "") ? Results.Ok() : Results.NotFound();

        // Lots (production and packing pallets): looked up by pallet, lot or item number.
        r[Wel + "Lots/GetLotHeaders"] = (db, b) =>
        {
            var text = (b.S("SearchText") ?? "").Trim();
            return J.Json(J.Array(db.Rows("Lots").Where(l => text.Length > 0 && (l.Is("DocumentNo", text) || l.Is("LotNo", text) || l.Is("ItemNo", text))).Select(Header)));
        };
        r[Wel + "Lots/GetLotLines"] = (db, b) => J.Json(J.Array(Lines(db, b.S("DocumentNo"))));
        r[Wel + "ProdOrderPalletHeader/GetNeedMoved"] = (db, b) => J.Json(J.Array(NeedMoved(db).Where(l => l.Is("LotType", "PROD") && At(l, b.S("Location"), b.S("Bin"))).Select(View)));
        r[Wel + "PackOrderPalletHeader/GetNeedMoved"] = (db, b) => J.Json(J.Array(NeedMoved(db).Where(l => l.Is("LotType", "PACK") && At(l, b.S("Location"), b.S("Bin"))).Select(View)));
        r[Wel + "OtherLots/GetNeedMoved"] = (db, b) =>
        {
            var excluded = (b["LocationBinsToExclude"] as JsonArray ?? b.Select(p => p.Value).OfType<JsonArray>().FirstOrDefault() ?? new JsonArray()).ToList();
            return J.Json(J.Array(NeedMoved(db).Where(l => !excluded.Any(x => At(l, x.S("Location"), x.S("Bin")))).Select(View)));
        };
        foreach (var (kind, type) in new[] { ("ProdOrderPalletHeader", "PROD"), ("PackOrderPalletHeader", "PACK") })
        {
            r[Wel + kind + "/GetByFilter"] = (db, b) => J.Json(J.Array(db.Rows("Lots").Where(l => l.Is("LotType", type) && l.Is("DocumentNo", b.S("DocumentNo"))).Select(Header)));
            r[Wel + kind + "/Update"] = (db, b) =>
            {
                var lot = db.Rows("Lots").FirstOrDefault(l => l.Is("LotType", type) && l.Is("DocumentNo", b.S("DocumentNo")));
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
        item["BulkCodeDetails"] = db.Rows("BulkCodes").FirstOrDefault(c => c.Is("Code", i.S("BulkCode")) && !string.IsNullOrEmpty(c.S("Code")))?.Copy();
        return item;
    }

    static string ImageUrl(Db db, string itemNo) => db.Files.ContainsKey(itemNo + ".jpg") ? db.BaseUrl + "/Files/" + itemNo + ".jpg" : "";

    // A lot needs moving while it sits at a location without a bin.
    static IEnumerable<JsonObject> NeedMoved(Db db) => db.Rows("Lots").Where(l => string.IsNullOrEmpty(l.S("CurrentBin")));
    static bool At(JsonObject lot, string location, string bin) => lot.Is("CurrentLocation", location) && lot.Is("CurrentBin", bin);

    static string LocationBin(JsonObject lot) => lot.S("CurrentLocation") + (string.IsNullOrEmpty(lot.S("CurrentBin")) ? "" : " / " + lot.S("CurrentBin"));
    static JsonObject Header(JsonObject lot)
    {
        var h = lot.Copy();
        h.Remove("Lines");
        h["LocationBin"] = LocationBin(lot);
        h["ProdOrder"] = (lot["Lines"] as JsonArray)?.FirstOrDefault().S("ProdOrder");
        return h;
    }
    static JsonNode View(JsonObject lot) => new JsonObject
    {
        ["DocumentNo"] = lot.S("DocumentNo"), ["LotType"] = lot.S("LotType"), ["ItemNo"] = lot.S("ItemNo"), ["Description"] = lot.S("Description"), ["Quantity"] = lot.D("Quantity"),
        ["Cartridges"] = lot.D("Cartridges"), ["DateTime"] = lot.S("CreatedDateTime"), ["LocationBin"] = LocationBin(lot), ["CurrentLocation"] = lot.S("CurrentLocation"), ["CurrentBin"] = lot.S("CurrentBin"),
    };
    static IEnumerable<JsonNode> Lines(Db db, string documentNo)
    {
        var lot = db.Rows("Lots").FirstOrDefault(l => l.Is("DocumentNo", documentNo));
        if (lot == null) return Enumerable.Empty<JsonNode>();
        return (lot["Lines"] as JsonArray ?? new JsonArray()).Select(l =>
        {
            var line = l.Copy();
            line["PalletID"] = lot.S("DocumentNo"); line["LotType"] = lot.S("LotType");
            line["CurrentLocation"] = lot.S("CurrentLocation"); line["CurrentBin"] = lot.S("CurrentBin");
            return (JsonNode)line;
        });
    }
}

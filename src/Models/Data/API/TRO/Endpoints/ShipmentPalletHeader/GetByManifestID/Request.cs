/*
 * Posts a manifest id to the main API and reads the pallet and box headers as a list, which is
 * null when the reply is unsuccessful or empty.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.GetByManifestID
{
    // The pallets and boxes of a manifest.
    public class Request : ApiRequest<List<Shipment_Pallet_Header>>
    {
        public string ManifestID { get; set; }

        public Request(string manifestID)
        {
            ManifestID = manifestID;
        }
    }
}

/*
 * Posts a pallet id to the main API and reads that pallet's lines, which are null when the reply
 * is unsuccessful or empty.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.GetByPalletID
{
    // The lines of a pallet or box.
    public class Request : ApiRequest<List<Shipment_Pallet_Line>>
    {
        public string PalletID { get; set; }

        public Request(string palletID)
        {
            PalletID = palletID;
        }
    }
}

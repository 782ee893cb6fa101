/*
 * Posts the pallet header to ShipmentPalletHeader/Delete on the main API connection; true means
 * the server answered 200 OK.
 */
using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Delete
{
    // Deletes an empty pallet or box.
    public class Request : ApiRequest<bool>
    {
        public Shipment_Pallet_Header Header { get; set; }

        public Request(Shipment_Pallet_Header header)
        {
            Header = header;
        }
    }
}

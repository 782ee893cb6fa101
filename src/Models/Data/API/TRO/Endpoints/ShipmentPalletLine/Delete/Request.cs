using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Delete
{
    // Removes a line from a pallet or box.
    public class Request : ApiRequest<bool>
    {
        public Shipment_Pallet_Line Line { get; set; }

        public Request(Shipment_Pallet_Line line)
        {
            Line = line;
        }
    }
}

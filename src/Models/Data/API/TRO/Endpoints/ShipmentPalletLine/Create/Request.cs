using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Create
{
    // Adds a line to a pallet or box and answers it as saved.
    public class Request : ApiRequest<Shipment_Pallet_Line>
    {
        public Shipment_Pallet_Line Line { get; set; }

        public Request(Shipment_Pallet_Line line)
        {
            Line = line;
        }
    }
}

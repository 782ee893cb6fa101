using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Update
{
    // Saves a pallet or box (status, type, dimensions, weights) and answers it as saved.
    public class Request : ApiRequest<Shipment_Pallet_Header>
    {
        public Shipment_Pallet_Header Header { get; set; }

        public Request(Shipment_Pallet_Header header)
        {
            Header = header;
        }
    }
}

using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.Create
{
    // Creates a pallet or box and answers it as saved (with its DocumentNo).
    public class Request : ApiRequest<Shipment_Pallet_Header>
    {
        public Shipment_Pallet_Header Header { get; set; }

        public Request(Shipment_Pallet_Header header)
        {
            Header = header;
        }
    }
}

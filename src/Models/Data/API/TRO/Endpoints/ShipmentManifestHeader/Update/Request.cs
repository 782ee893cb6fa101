using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.Update
{
    // Saves a manifest (note, status) and answers it as saved.
    public class Request : ApiRequest<Shipment_Manifest_Header>
    {
        public Shipment_Manifest_Header Header { get; set; }

        public Request(Shipment_Manifest_Header header)
        {
            Header = header;
        }
    }
}

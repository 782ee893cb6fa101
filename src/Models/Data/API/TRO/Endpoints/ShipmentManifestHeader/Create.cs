using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader
{
    // A class, not a namespace: OverviewPage names it as Create.Request under "using ...Endpoints.ShipmentManifestHeader".
    public static class Create
    {
        // Creates a manifest and answers it as saved.
        public class Request : ApiRequest<Shipment_Manifest_Header>
        {
            public Shipment_Manifest_Header Header { get; set; }

            public Request(Shipment_Manifest_Header header)
            {
                Header = header;
            }
        }
    }
}

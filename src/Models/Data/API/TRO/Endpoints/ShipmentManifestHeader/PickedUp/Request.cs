/*
 * Posts the whole manifest header to Data/API/TRO/Endpoints/ShipmentManifestHeader/PickedUp; the
 * answer is true only on a 200 OK reply.
 */
using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.PickedUp
{
    // Reports a manifest picked up.
    public class Request : ApiRequest<bool>
    {
        public Shipment_Manifest_Header Header { get; set; }

        public Request(Shipment_Manifest_Header header)
        {
            Header = header;
        }
    }
}

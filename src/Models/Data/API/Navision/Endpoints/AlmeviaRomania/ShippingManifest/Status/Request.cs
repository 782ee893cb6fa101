using System.Collections.Generic;

namespace DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.ShippingManifest.Status
{
    // The Navision status (carrier, reference, pickup date) of manifests.
    public class Request : ApiRequest<List<ShippingManifestStatus>>
    {
        public List<string> DocumentNos { get; set; }

        public Request(List<string> documentNos)
        {
            DocumentNos = documentNos;
        }
    }
}

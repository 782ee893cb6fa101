using System.Collections.Generic;
using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.ByStatus.Open
{
    // The open and rejected manifests of a company.
    public class Request : ApiRequest<List<Shipment_Manifest_Header>>
    {
        public string Company { get; set; }

        public Request(string company)
        {
            Company = company;
        }
    }
}

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.CreateInNavAndClose
{
    // Completes a manifest: its packing list goes to Navision and the manifest to logistics.
    public class Request : ApiRequest<bool>
    {
        public string DocumentNo { get; set; }
        public string Username { get; set; }

        public Request(string documentNo, string username)
        {
            DocumentNo = documentNo;
            Username = username;
        }
    }
}

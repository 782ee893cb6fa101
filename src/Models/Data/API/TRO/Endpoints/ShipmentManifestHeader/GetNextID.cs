namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader
{
    // A class, not a namespace: OverviewPage names it as GetNextID.Request under "using ...Endpoints.ShipmentManifestHeader".
    public static class GetNextID
    {
        // The next free manifest id.
        public class Request : ApiRequest<string>
        {
            public string Username { get; set; }

            public Request(string username)
            {
                Username = username;
            }
        }
    }
}

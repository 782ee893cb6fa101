namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Query
{
    // Items or lots found by a search, with the sales lines they can go to.
    public class Request : ApiRequest<SearchQueryResponse>
    {
        public SearchQuery SearchQuery { get; set; }

        public Request(SearchQuery searchQuery)
        {
            SearchQuery = searchQuery;
        }
    }
}

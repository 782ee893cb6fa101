/*
 * Search input posted inside the pallet line Query request: a customer number plus the text to
 * look up.
 */
namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Query
{
    public class SearchQuery
    {
        public string CustomerNo { get; set; }
        public string QueryString { get; set; }
    }
}

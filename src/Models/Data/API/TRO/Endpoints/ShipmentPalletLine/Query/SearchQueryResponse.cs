/*
 * Answer to a pallet line search: whether items or lots were found, together with the list of
 * results.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Query
{
    public class SearchQueryResponse
    {
        public SearchQueryResponseType SearchQueryResponseType { get; set; }
        public List<SearchQueryResult> SearchQueryResults { get; set; }
    }

    // Whether the search found an item or a lot.
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum SearchQueryResponseType
    {
        /// <summary>
        /// Because of the string enum converter on this type, the JSON names "Item" and "Lot" map
        /// to these members.
        /// </summary>
        Item,
        Lot
    }
}

/*
 * Carries one search string to the lot header endpoint; the response is typed as a list of
 * LotHeader.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.WELVAVEX.StoredProcedures;

namespace DorraTra.Models.Data.API.WELVAVEX.Endpoints.Lots.GetLotHeaders
{
    // Lots by lot, pallet or item number.
    public class Request : ApiRequest<List<LotHeader>>
    {
        public string SearchText { get; set; }

        public Request(string searchText)
        {
            SearchText = searchText;
        }
    }
}

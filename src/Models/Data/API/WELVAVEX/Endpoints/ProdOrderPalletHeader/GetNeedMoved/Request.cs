/*
 * Sends one location and one bin. The response is a list of View_Pallet_Header_NeedsMoved, the row
 * type the other-lots request also returns.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.WELVAVEX.Views;

namespace DorraTra.Models.Data.API.WELVAVEX.Endpoints.ProdOrderPalletHeader.GetNeedMoved
{
    // The production lots at a location/bin that need moving.
    public class Request : ApiRequest<List<View_Pallet_Header_NeedsMoved>>
    {
        public string Location { get; set; }
        public string Bin { get; set; }

        public Request(string location, string bin)
        {
            Location = location;
            Bin = bin;
        }
    }
}

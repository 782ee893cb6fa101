/*
 * Sends a list of location and bin pairs to leave out. The response is a list of
 * View_Pallet_Header_NeedsMoved rows, the same row type the production lot request returns.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.WELVAVEX.Views;

namespace DorraTra.Models.Data.API.WELVAVEX.Endpoints.OtherLots.GetNeedMoved
{
    // Lots that need moving anywhere but the given locations/bins.
    public class Request : ApiRequest<List<View_Pallet_Header_NeedsMoved>>
    {
        public List<LocationBin> LocationBinsToExclude { get; set; }

        public Request(List<LocationBin> locationBinsToExclude)
        {
            LocationBinsToExclude = locationBinsToExclude;
        }
    }
}

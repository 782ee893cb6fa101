using System.Collections.Generic;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.OutstandingSalesLines
{
    // The open sales lines of a customer's ship-to (searched by text) at the user's locations.
    public class Request : ApiRequest<List<SALESLINESBYCUSTOMERANDSHIPTOCODE>>
    {
        public string CustomerNo { get; set; }
        public string ShipToCode { get; set; }
        public string SearchText { get; set; }
        public List<string> LocationCodes { get; set; }

        public Request(string customerNo, string shipToCode, string searchText, List<string> locationCodes)
        {
            CustomerNo = customerNo;
            ShipToCode = shipToCode;
            SearchText = searchText;
            LocationCodes = locationCodes;
        }
    }
}

using System.Collections.Generic;
using DorraTra.Models.Data.API.Navision.Views;

namespace DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.OrdersByShipToCode
{
    // Outstanding sales by customer and ship-to for the given locations.
    public class Request : ApiRequest<List<View_OrdersByShipToCode>>
    {
        public List<string> LocationCodes { get; set; }

        public Request(List<string> locationCodes)
        {
            LocationCodes = locationCodes;
        }
    }
}

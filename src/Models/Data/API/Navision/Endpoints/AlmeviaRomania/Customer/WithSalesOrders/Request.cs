using System.Collections.Generic;

namespace DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.Customer.WithSalesOrders
{
    // The customers that have open sales orders.
    public class Request : ApiRequest<List<Tables.AlmeviaRomania.Customer>>
    {
    }
}

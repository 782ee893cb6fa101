using System.Collections.Generic;

namespace DorraTra.Models.Data.API.TRO.Endpoints.Printer.GetActive
{
    // The printers in use.
    public class Request : ApiRequest<List<Tables.Printer>>
    {
    }
}

using System.Collections.Generic;

namespace DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.Items.WhereUsed
{
    // The items whose BOM holds the item.
    public class Request : ApiRequest<List<Tables.AlmeviaRomania.Item>>
    {
        public string ItemNo { get; set; }

        public Request(string itemNo)
        {
            ItemNo = itemNo;
        }
    }
}

/*
 * The namespace sits under Navision, so ApiRequest sends this request to the Navision connection
 * rather than the main API.
 */
namespace DorraTra.Models.Data.API.Navision.AlmeviaRomania.Items.Inventory
{
    // An item's quantity per location.
    public class Request : ApiRequest<Inventory>
    {
        public string ItemNo { get; set; }

        public Request(string itemNo)
        {
            ItemNo = itemNo;
        }
    }
}

namespace DorraTra.Models.Data.API.Image.Get
{
    // The URL of an item's image ("" when it has none).
    public class Request : ApiRequest<string>
    {
        public string ItemNo { get; set; }

        public Request(string itemNo)
        {
            ItemNo = itemNo;
        }
    }
}

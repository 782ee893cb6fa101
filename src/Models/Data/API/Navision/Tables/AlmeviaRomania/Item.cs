using System.Threading.Tasks;

namespace DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania
{
    public class Item
    {
        public string No_ { get; set; }
        public string Description { get; set; }
        public string ProductionBomNo_ { get; set; }
        public BulkCodeDetails BulkCodeDetails { get; set; }

        // Asks the Image API for the item's image URL ("" or null when it has none).
        public async Task<string> GetItemImageUrlAsync()
        {
            return await new Image.Get.Request(No_).GetResponseAsync();
        }
    }
}

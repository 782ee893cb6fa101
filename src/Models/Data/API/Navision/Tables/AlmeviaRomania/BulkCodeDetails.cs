/*
 * Bulk code of an item, with its description and a decimal quantity.
 */
namespace DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania
{
    public class BulkCodeDetails
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
    }
}

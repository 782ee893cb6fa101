/*
 * One line of a production BOM: component number, description and quantity.
 */
namespace DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania
{
    public class Production_BOM_Line
    {
        public string No_ { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
    }
}

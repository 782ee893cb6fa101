/*
 * Answer row for outstanding sales by ship-to, with display strings built from its fields and an
 * IsSelected flag.
 */
namespace DorraTra.Models.Data.API.Navision.Views
{
    // Outstanding sales of a customer's ship-to.
    public class View_OrdersByShipToCode
    {
        public string SellToCustomerNo { get; set; }
        public string SellToCustomerName { get; set; }
        public string ShipToCode { get; set; }
        public string ShipToAddress { get; set; }
        public decimal OutstandingQuantity { get; set; }
        public bool IsSelected { get; set; }

        public string CustomerNoAndName => SellToCustomerNo + " - " + SellToCustomerName;
        /// <summary>
        /// Without a ship-to code only the address shows; code "S1" with address "Depot" reads "S1
        /// - Depot".
        /// </summary>
        public string ShipToCodeAndAddress => string.IsNullOrEmpty(ShipToCode) ? ShipToAddress : ShipToCode + " - " + ShipToAddress;
    }
}

/*
 * Ties a lot of an item to its pallet (PalletID), its manifest (ManifestID) and its sales order
 * line, with the customer's own item and order numbers and who recorded it and when. Quantity is a
 * decimal, so part quantities are kept exactly.
 */
using System;

namespace DorraTra.Models.Data.API.TRO.Tables
{
    // A quantity of a sales line put on a pallet or box.
    public class Shipment_Pallet_Line
    {
        public int RecordID { get; set; }
        public string PalletID { get; set; }
        public string ManifestID { get; set; }
        public string Company { get; set; }
        public string ItemNo { get; set; }
        public string Description { get; set; }
        public string LotNo { get; set; }
        public decimal Quantity { get; set; }
        public string UOM { get; set; }
        public string SalesOrderNo { get; set; }
        public int SalesOrderLineNo { get; set; }
        public string ProdOrderNo { get; set; }
        public string BrandCode { get; set; }
        public string CustomerItemNo { get; set; }
        public string CustomerOrderNo { get; set; }
        public string Username { get; set; }
        public DateTime DateTime { get; set; }
        public bool IsSelected { get; set; }
    }
}

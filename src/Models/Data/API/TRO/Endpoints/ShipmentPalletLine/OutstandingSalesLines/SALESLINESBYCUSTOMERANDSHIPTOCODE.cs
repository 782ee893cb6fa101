using System;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.OutstandingSalesLines
{
    // An open sales line and how much of it can still go on a pallet.
    public class SALESLINESBYCUSTOMERANDSHIPTOCODE
    {
        public string DocumentNo_ { get; set; }
        public int LineNo_ { get; set; }
        public string No_ { get; set; }
        public string Description { get; set; }
        public DateTime ShipmentDate { get; set; }
        public decimal OutstandingQuantity { get; set; }
        public decimal QuantityLeftOnSalesLine { get; set; }
        public decimal QuantityAvailableOnHand { get; set; }
        public string LotNo { get; set; }
        public string UOM { get; set; }
        public string ProdOrderNo { get; set; }
        public string BrandCode { get; set; }
        public string CustomerItemNo { get; set; }
        public string CustomerOrderNo { get; set; }

        // What is left to ship of the line, as far as the stock on hand goes.
        public decimal QuantityCanAdd => Math.Max(0, Math.Min(QuantityLeftOnSalesLine, QuantityAvailableOnHand));
        public bool NoQuantity => QuantityCanAdd <= 0;
    }
}

/*
 * A lot row from a stored procedure result: its kind as text, item, production order, decimal
 * quantity, one combined LocationBin string and its creation time.
 */
using System;

namespace DorraTra.Models.Data.API.WELVAVEX.StoredProcedures
{
    // A production (PROD) or packing (PACK) lot.
    public class LotHeader
    {
        public string DocumentNo { get; set; }
        public string LotType { get; set; }
        public string ItemNo { get; set; }
        public string Description { get; set; }
        public string ProdOrder { get; set; }
        public decimal Quantity { get; set; }
        public string LocationBin { get; set; }
        public DateTime CreatedDateTime { get; set; }
    }
}

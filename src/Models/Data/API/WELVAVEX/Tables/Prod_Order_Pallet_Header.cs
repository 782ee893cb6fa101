using System;

namespace DorraTra.Models.Data.API.WELVAVEX.Tables
{
    // A production lot (pallet) and where it is.
    public class Prod_Order_Pallet_Header
    {
        public string DocumentNo { get; set; }
        public string CurrentLocation { get; set; }
        public string CurrentBin { get; set; }
        public string LastMovedUsername { get; set; }
        public DateTime? LastMovedDateTime { get; set; }
    }
}

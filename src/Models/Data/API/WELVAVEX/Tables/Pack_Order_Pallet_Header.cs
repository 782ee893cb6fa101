using System;

namespace DorraTra.Models.Data.API.WELVAVEX.Tables
{
    // A packing lot (pallet) and where it is.
    public class Pack_Order_Pallet_Header
    {
        public string DocumentNo { get; set; }
        public string CurrentLocation { get; set; }
        public string CurrentBin { get; set; }
        public string LastMovedUsername { get; set; }
        public DateTime? LastMovedDateTime { get; set; }
    }
}

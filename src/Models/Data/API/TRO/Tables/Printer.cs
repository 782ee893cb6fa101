/*
 * A printer record read from JSON: its name and two pallet-report flags.
 */
namespace DorraTra.Models.Data.API.TRO.Tables
{
    public class Printer
    {
        public string PrinterName { get; set; }
        public bool Allow_PalletReport { get; set; }
        public bool Default_PalletReport { get; set; }
    }
}

/*
 * Carries a finished pallet's length, width, height, gross and net weight, and pallet type as
 * plain settable properties.
 */
using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.Views.ShippingPages.Manifests
{
    public class CompletePalletResult
    {
        public decimal LengthInCm { get; set; }
        public decimal WidthInCm { get; set; }
        public decimal HeightInCm { get; set; }
        /// <summary>
        /// Gross and net weight are set independently, and nothing here checks one against the
        /// other.
        /// </summary>
        public decimal GrossWeightInKg { get; set; }
        public decimal NetWeightInKg { get; set; }
        public PalletType PalletType { get; set; }
    }
}

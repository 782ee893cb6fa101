using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Query
{
    // An item (or a lot of it) found by a search: the sales line chosen for it and the quantity to add.
    public class SearchQueryResult : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string ItemNo { get; set; }
        public string Description { get; set; }
        public string ProdOrderNumber { get; set; }
        public bool ProdOrderHasSalesOrder { get; set; }
        public string LotNumber { get; set; }
        public decimal LotQuantity { get; set; }
        public List<SalesInfo> SalesInfos { get; set; } = new List<SalesInfo>();

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                Changed(nameof(IsSelected));
            }
        }

        private decimal quantityToAdd;
        public decimal QuantityToAdd
        {
            get => quantityToAdd;
            set
            {
                quantityToAdd = value;
                Changed(nameof(QuantityToAdd), nameof(QuantityToAddInvalid));
            }
        }

        private SalesInfo selectedSalesInfo;
        public SalesInfo SelectedSalesInfo
        {
            get => selectedSalesInfo;
            set
            {
                selectedSalesInfo = value;
                Changed(nameof(SelectedSalesInfo), nameof(ShowSelectedSalesOrder), nameof(ShowSelectSalesOrder), nameof(ShowNoSalesOrder), nameof(QuantityToAddInvalid));
            }
        }

        public int SalesInfoCount => SalesInfos == null ? 0 : SalesInfos.Count;
        public bool ShowSelectedSalesOrder => SelectedSalesInfo != null;
        public bool ShowSelectSalesOrder => SelectedSalesInfo == null && SalesInfoCount > 0;
        public bool ShowNoSalesOrder => SalesInfoCount == 0;

        // More than the chosen sales line takes, or (for a lot) more than the lot holds.
        public bool QuantityToAddInvalid =>
            QuantityToAdd < 0
            || (SelectedSalesInfo != null && QuantityToAdd > SelectedSalesInfo.AvailableToAddQuantity)
            || (!string.IsNullOrEmpty(LotNumber) && QuantityToAdd > LotQuantity);

        // Chooses the first sales line that can still take a quantity, and as much as it takes (at most the lot's quantity).
        public void SelectDefaultSalesInfo()
        {
            SelectedSalesInfo = SalesInfos?.FirstOrDefault(s => s.AvailableToAddQuantity > 0);
            QuantityToAdd = SelectedSalesInfo == null ? 0 : SelectedSalesInfo.AvailableToAddQuantity;
            if (!string.IsNullOrEmpty(LotNumber) && LotQuantity < QuantityToAdd)
                QuantityToAdd = LotQuantity;
        }

        private void Changed(params string[] names)
        {
            foreach (var name in names)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

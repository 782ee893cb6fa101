using System.Collections.Generic;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.OutstandingSalesLines;

namespace DorraTra.ViewModels.ShippingPages.Manifests
{
    public class AddItemsViewModel : BaseViewModel
    {
        private string searchText;
        private List<SALESLINESBYCUSTOMERANDSHIPTOCODE> palletHeaderNeedsMoved;
        private SALESLINESBYCUSTOMERANDSHIPTOCODE selectedQtyPart;
        private bool noItems;
        public readonly Shipment_Pallet_Header Shipment_Pallet_Header;

        public string CameraIcon => "\uf030";
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        public List<SALESLINESBYCUSTOMERANDSHIPTOCODE> PalletHeaderNeedsMoved
        {
            get => palletHeaderNeedsMoved;
            set
            {
                SetProperty(ref palletHeaderNeedsMoved, value);
                OnPropertyChanged(nameof(LotCount));
                if (value == null || value.Count == 0)
                {
                    NoItems = true;
                }
                else
                {
                    NoItems = false;
                }
            }
        }

        public SALESLINESBYCUSTOMERANDSHIPTOCODE SelectedQtyPart
        {
            get => selectedQtyPart;
            set
            {
                SetProperty(ref selectedQtyPart, value);
                if (value == null)
                    return;
                ItemSelected?.Invoke(value);
            }
        }
        public int LotCount
        {
            get
            {
                if (PalletHeaderNeedsMoved == null)
                {
                    return 0;
                }
                else
                {
                    return PalletHeaderNeedsMoved.Count;
                }
            }
        }

        public bool NoItems
        {
            get => noItems;
            set => SetProperty(ref noItems, value);
        }

        public delegate void ItemSelectedHandler(SALESLINESBYCUSTOMERANDSHIPTOCODE QtyPart);

        public event ItemSelectedHandler ItemSelected;

        public AddItemsViewModel(Shipment_Pallet_Header shipment_Pallet_Header)
        {
            Shipment_Pallet_Header = shipment_Pallet_Header;
        }
    }
}

/*
 * Holds the state for choosing a sales line to add to one shipment pallet header: the SalesLines
 * list, a count derived from it, an empty-list flag and the current pick. The view model does
 * nothing with a chosen line itself. It only passes the choice to whoever subscribes to
 * ItemSelected.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.OutstandingSalesLines;

namespace DorraTra.ViewModels.ShippingPages.Manifests
{
    public class AddItemsViewModel : BaseViewModel
    {
        private string searchText;
        private List<SALESLINESBYCUSTOMERANDSHIPTOCODE> salesLines;
        private SALESLINESBYCUSTOMERANDSHIPTOCODE selectedSalesLine;
        private bool noItems;
        /// <summary>
        /// Assigned once in the constructor and readonly, so it stays the same header for the life
        /// of this view model.
        /// </summary>
        public readonly Shipment_Pallet_Header Shipment_Pallet_Header;

        public string CameraIcon => "\uf030";
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        public List<SALESLINESBYCUSTOMERANDSHIPTOCODE> SalesLines
        {
            get => salesLines;
            set
            {
                SetProperty(ref salesLines, value);
                // SalesLineCount has no field or setter of its own, so its change is announced
                // here each time the list is replaced. NoItems ends true for a null list as well
                // as an empty one; for example, an empty list gives a count of 0 and NoItems true.
                OnPropertyChanged(nameof(SalesLineCount));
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

        public SALESLINESBYCUSTOMERANDSHIPTOCODE SelectedSalesLine
        {
            get => selectedSalesLine;
            set
            {
                SetProperty(ref selectedSalesLine, value);
                // A null selection, such as clearing the pick, is stored but does not raise
                // ItemSelected.
                if (value == null)
                    return;
                ItemSelected?.Invoke(value);
            }
        }
        /// <summary>
        /// Returns 0 for a null list, so bindings never see an exception before the first load.
        /// </summary>
        public int SalesLineCount
        {
            get
            {
                if (SalesLines == null)
                {
                    return 0;
                }
                else
                {
                    return SalesLines.Count;
                }
            }
        }

        public bool NoItems
        {
            get => noItems;
            set => SetProperty(ref noItems, value);
        }

        public delegate void ItemSelectedHandler(SALESLINESBYCUSTOMERANDSHIPTOCODE salesLine);

        public event ItemSelectedHandler ItemSelected;

        public AddItemsViewModel(Shipment_Pallet_Header shipment_Pallet_Header)
        {
            Shipment_Pallet_Header = shipment_Pallet_Header;
        }
    }
}

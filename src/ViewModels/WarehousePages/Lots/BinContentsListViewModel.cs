/*
 * Lists lots that need moving for one lot type, lets the user tick several for a move, and tracks
 * counts and empty states for the page. The constructor fixes which endpoint SearchBinAsync will
 * use and with what location filter. Search results land in PalletHeaderNeedsMoved, whose setter
 * keeps LotCount and NoItems in step. SelectedLots is observed so each add or remove flips
 * IsSelected on the matching list row and reports the new selection count through
 * MoveLotsButtonTitleUpdated, while GetLotFromViewAsync turns a chosen row into its lot lines.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.Models;
using DorraTra.Models.Data.API.WELVAVEX.Endpoints.OtherLots.GetNeedMoved;
using DorraTra.Models.Data.API.WELVAVEX.Endpoints.PackOrderPalletHeader;
using DorraTra.Models.Data.API.WELVAVEX.Endpoints.ProdOrderPalletHeader;
using DorraTra.Models.Data.API.WELVAVEX.StoredProcedures;
using DorraTra.Models.Data.API.WELVAVEX.Views;
using Xamarin.Forms;

namespace DorraTra.ViewModels.WarehousePages.Lots
{
    public class BinContentsListViewModel : BaseViewModel
    {
        #region Properties

        private string location;
        public string Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }

        private string bin;
        public string Bin
        {
            get => bin;
            set => SetProperty(ref bin, value);
        }

        public string CameraIcon => "\uF030";

        private string searchText;
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        private List<View_Pallet_Header_NeedsMoved> palletHeaderNeedsMoved;
        /// <summary>
        /// Assigning a list also raises LotCount's change, because LotCount is computed from this
        /// list and has no setter of its own; null and empty lists both set NoItems.
        /// </summary>
        public List<View_Pallet_Header_NeedsMoved> PalletHeaderNeedsMoved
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

        private View_Pallet_Header_NeedsMoved selectedPalletHeader = null;
        /// <summary>
        /// ItemSelected fires only for a non-null value, so clearing the selection is silent.
        /// </summary>
        public View_Pallet_Header_NeedsMoved SelectedPalletHeader
        {
            get => selectedPalletHeader;
            set
            {
                SetProperty(ref selectedPalletHeader, value);
                if (value != null)
                {
                    ItemSelected?.Invoke(value);
                }
            }
        }

        public int LotCount
        {
            get => PalletHeaderNeedsMoved == null ? 0 : PalletHeaderNeedsMoved.Count;
        }

        private ObservableCollection<View_Pallet_Header_NeedsMoved> selectedLots = new ObservableCollection<View_Pallet_Header_NeedsMoved>();
        /// <summary>
        /// Replacing the collection reports its count and empty state here, but the
        /// CollectionChanged handler is attached in the constructor to the collection that existed
        /// then.
        /// </summary>
        public ObservableCollection<View_Pallet_Header_NeedsMoved> SelectedLots
        {
            get => selectedLots;
            set
            {
                SetProperty(ref selectedLots, value);
                MoveLotsButtonTitleUpdated?.Invoke(SelectedLots.Count);
                if (value == null || value.Count == 0)
                {
                    NoSelectedItems = true;
                }
                else
                {
                    NoSelectedItems = false;
                }
            }
        }

        private bool noItems;
        public bool NoItems
        {
            get => noItems;
            set => SetProperty(ref noItems, value);
        }

        private bool noSelectedItems = true;
        public bool NoSelectedItems
        {
            get => noSelectedItems;
            set => SetProperty(ref noSelectedItems, value);
        }

        public event ItemSelectedHandler ItemSelected;
        public delegate void ItemSelectedHandler(View_Pallet_Header_NeedsMoved palletHeader);
        public event IntHandler MoveLotsButtonTitleUpdated;
        public delegate void IntHandler(int i);


        /// <summary>
        /// Set once in the constructor and read by SearchBinAsync to pick an endpoint.
        /// </summary>
        private MoveLotType LotType;

        // Used for the new Move Other and Move Lot Type. This will allow the flexibility to add the other locations/bins that should be excluded.
        private List<LocationBin> LocationBinsToExcludeForOtherLotType;
        #endregion

        public BinContentsListViewModel(MoveLotType lotType)
        {
            LotType = lotType;

            // Production and Packing both filter on the same location with an empty bin. Other
            // leaves Location and Bin unset and instead excludes that location/bin pair, so the
            // exclusion list is built only for Other.
            switch (lotType)
            {
                case MoveLotType.Production:
                    Location = "PRD FIN 1";
                    Bin = "";
                    break;
                case MoveLotType.Packing:
                    Location = "PRD FIN 1";
                    Bin = "";
                    break;
                case MoveLotType.Other:
                    LocationBinsToExcludeForOtherLotType = new List<LocationBin>() 
                    { 
                        new LocationBin()
                        {
                            Location = "PRD FIN 1",
                            Bin = ""
                        }
                    };
                    break;
            }
            SelectedLots.CollectionChanged += SelectedLots_CollectionChanged;
        }

        /// <summary>
        /// Matches rows by DocumentNo to keep their IsSelected flags in line with SelectedLots,
        /// then raises a change for the whole list so bound rows re-read their flags. First throws
        /// if a lot has no matching row, and PalletHeaderNeedsMoved must be non-null. Clear raises
        /// a Reset with no NewItems or OldItems, so then only the count and empty state update.
        /// </summary>
        private void SelectedLots_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedLots == null || SelectedLots.Count == 0)
            {
                NoSelectedItems = true;
                MoveLotsButtonTitleUpdated?.Invoke(0);
            }
            else
            {
                NoSelectedItems = false;
                MoveLotsButtonTitleUpdated?.Invoke(SelectedLots.Count);
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    PalletHeaderNeedsMoved.Where(p => p.DocumentNo == (item as View_Pallet_Header_NeedsMoved).DocumentNo).First().IsSelected = true;
                }
                OnPropertyChanged("PalletHeaderNeedsMoved");
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    PalletHeaderNeedsMoved.Where(p => p.DocumentNo == (item as View_Pallet_Header_NeedsMoved).DocumentNo).First().IsSelected = false;
                }
                OnPropertyChanged("PalletHeaderNeedsMoved");
            }
        }

        /// <summary>
        /// Empties the list and the selection before querying, so no stale rows or ticks survive
        /// into the new result. NoItems is forced false so the empty-state view stays hidden while
        /// the request runs.
        /// </summary>
        public async Task SearchBinAsync()
        {
            PalletHeaderNeedsMoved = null;
            NoItems = false;
            SelectedLots.Clear();

            // If LotType matches none of the three cases, PalletHeaderNeedsMoved stays null and
            // NoItems ends true.
            if (LotType == MoveLotType.Production)
            {
                PalletHeaderNeedsMoved = await new DorraTra.Models.Data.API.WELVAVEX.Endpoints.ProdOrderPalletHeader.GetNeedMoved.Request(Location, Bin).GetResponseAsync();
            }
            else if (LotType == MoveLotType.Packing)
            {
                PalletHeaderNeedsMoved = await new DorraTra.Models.Data.API.WELVAVEX.Endpoints.PackOrderPalletHeader.GetNeedMoved.Request(Location, Bin).GetResponseAsync();
            }
            else if (LotType == MoveLotType.Other)
            {
                PalletHeaderNeedsMoved = await new DorraTra.Models.Data.API.WELVAVEX.Endpoints.OtherLots.GetNeedMoved.Request(LocationBinsToExcludeForOtherLotType).GetResponseAsync();
            }

            if (PalletHeaderNeedsMoved == null || PalletHeaderNeedsMoved.Count == 0)
            {
                NoItems = true;
            }
            else
            {
                NoItems = false;
            }
        }

        /// <summary>
        /// Finds a loaded row by case-insensitive DocumentNo and returns the first match or null.
        /// For example, "ab12" matches a row whose DocumentNo is "AB12". SearchText is cleared
        /// before matching; the captured text must be non-null whenever the list is loaded, since
        /// ToUpper is called on it.
        /// </summary>
        public View_Pallet_Header_NeedsMoved SearchLot()
        {
            var itemToSearch = SearchText;
            SearchText = "";

            if (PalletHeaderNeedsMoved != null && PalletHeaderNeedsMoved.Any(p => p.DocumentNo.ToUpper() == itemToSearch.ToUpper()))
            {
                return PalletHeaderNeedsMoved.Where(p => p.DocumentNo.ToUpper() == itemToSearch.ToUpper()).First();
            }

            return null;
        }

        /// <summary>
        /// Clears the displayed list before fetching, then loads the lot lines for the row's
        /// DocumentNo and LotType.
        /// </summary>
        public async Task<List<LotLine>> GetLotFromViewAsync(View_Pallet_Header_NeedsMoved view)
        {
            PalletHeaderNeedsMoved = null;
            NoItems = false;
            return await LotLine.GetLotLinesAsync(view.DocumentNo, view.LotType);
        }
    }
}

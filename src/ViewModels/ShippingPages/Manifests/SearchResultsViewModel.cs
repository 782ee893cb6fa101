/*
 * Presents the results of a shipment pallet line query and lets the user mark lots. The
 * constructor copies the response's result list into SearchQueryResults, which sets NoItems and
 * notifies LotCount, and subscribes to SelectedLots so that adding or removing lots flips the
 * matching results' IsSelected flags and updates NoSelectedItems. SelectAll is a three-state flag
 * whose changes refresh SelectAllVisible and UnSelectAllVisible. Row actions arrive as commands
 * carrying a SearchQueryResult and are passed on as events for the page to handle.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using System.Timers;
using System.Windows.Input;

using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentPalletLine.Query;
using DorraTra.Models.Data.API.TRO.Tables;

using System.Collections.Generic;

using Xamarin.Forms;
using System.Collections.Specialized;

namespace DorraTra.ViewModels.ShippingPages.Manifests
{
    public class SearchResultsViewModel : BaseViewModel
    {

        #region Event Setup
        /// <summary>
        /// All four events share this handler type and pass the result row they concern.
        /// </summary>
        public delegate void ItemSelectedHandler(SearchQueryResult searchQueryResult);
        public event ItemSelectedHandler ItemSelected;
        public event ItemSelectedHandler ReopenPallet;
        public event ItemSelectedHandler SelectSalesOrder;
        public event ItemSelectedHandler UpdateQuantityToAdd;
        #endregion

        #region Icons

        public string CameraIcon { get; } = "\uF030";

        #endregion

        #region Data Bindings

        private string searchText;
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        private SearchQueryResponse searchQueryResponse;
        public SearchQueryResponse SearchQueryResponse
        {
            get => searchQueryResponse;
            set => SetProperty(ref searchQueryResponse, value);
        }

        private List<SearchQueryResult> searchQueryResults;
        public List<SearchQueryResult> SearchQueryResults
        {
            get => searchQueryResults;
            set
            {
                SetProperty(ref searchQueryResults, value);
                // LotCount has no setter, so it is notified here; it counts
                // SearchQueryResponse.SearchQueryResults rather than this property, so the two
                // agree only while both hold the same list, as they do after construction.
                OnPropertyChanged("LotCount");

                if (value == null || value.Count == 0)
                {
                    NoItems = true;
                    return;
                }
                else
                    NoItems = false;

            }
        }

        private SearchQueryResult selectedSearchQueryResult;
        public SearchQueryResult SelectedSearchQueryResult
        {
            get => selectedSearchQueryResult;
            set
            {
                SetProperty(ref selectedSearchQueryResult, value);

                if (value == null)
                    return;

                ItemSelected?.Invoke(value);
            }
        }

        /// <summary>
        /// Zero when there is no response or it carries no result list.
        /// </summary>
        public int LotCount
        {
            get
            {
                if (SearchQueryResponse == null || SearchQueryResponse.SearchQueryResults == null)
                    return 0;

                return SearchQueryResponse.SearchQueryResults.Count;
            }
        }

        /// <summary>
        /// Created at field initialization so the constructor can subscribe to its
        /// CollectionChanged; a collection assigned later through the setter is not watched by that
        /// handler.
        /// </summary>
        private ObservableCollection<SearchQueryResult> selectedLots = new ObservableCollection<SearchQueryResult>();
        public ObservableCollection<SearchQueryResult> SelectedLots
        {
            get => selectedLots;
            set
            {
                SetProperty(ref selectedLots, value);

                if (value == null || value.Count == 0)
                {
                    NoSelectedItems = true;
                    return;
                }

                NoSelectedItems = false;
            }
        }

        private bool noItems;
        public bool NoItems
        {
            get => noItems;
            set
            {
                SetProperty(ref noItems, value);
            }
        }

        /// <summary>
        /// Starts true because SelectedLots starts empty.
        /// </summary>
        private bool noSelectedItems = true;
        public bool NoSelectedItems
        {
            get => noSelectedItems;
            set
            {
                SetProperty(ref noSelectedItems, value);
            }
        }

        private bool? selectAll = null;
        public bool? SelectAll
        {
            get
            {
                return selectAll;
            }
            set
            {
                SetProperty(ref selectAll, value);

                OnPropertyChanged("SelectAllVisible");
                OnPropertyChanged("UnSelectAllVisible");
            }
        }

        /// <summary>
        /// Null and false both count as not all selected, so only true switches from the select-all
        /// option to the unselect-all option.
        /// </summary>
        public bool SelectAllVisible
        {
            get
            {
                return (selectAll == null || selectAll == false);
            }
        }

        public bool UnSelectAllVisible
        {
            get
            {
                return (selectAll == true);
            }
        }

        #endregion

        public readonly Shipment_Manifest_Header Shipment_Manifest_Header;

        public SearchResultsViewModel(SearchQueryResponse _searchQueryResponse)
        {

            SearchQueryResponse = _searchQueryResponse;
            // The response must not be null because its list is read directly; a null list inside
            // it is allowed and sets NoItems true.
            SearchQueryResults = _searchQueryResponse.SearchQueryResults;

            //set this to watch for changes
            SelectedLots.CollectionChanged += SelectedLots_CollectionChanged;

        }

        /// <summary>
        /// Matches each added or removed lot to the first result with the same ItemNo and
        /// ProdOrderNumber and sets its IsSelected; adding a lot for item X on order P marks the
        /// first X/P row selected, and removing it clears that flag.
        /// </summary>
        private void SelectedLots_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //if nothing is left in the item selected. Signal to hide the selected items tab
            if (SelectedLots == null || SelectedLots.Count == 0)
                NoSelectedItems = true;
            else
                NoSelectedItems = false;

            //if something is added and its not left over data
            if (e.NewItems != null) {
                foreach (object item in e.NewItems)
                {
                    // Only ItemNo and ProdOrderNumber are compared, so when several rows share
                    // both values just the first one is flagged.
                    List<SearchQueryResult> queryResults = SearchQueryResults.Where(p => p.ItemNo == (item as SearchQueryResult).ItemNo && p.ProdOrderNumber == (item as SearchQueryResult).ProdOrderNumber).ToList();
                    if (queryResults.Any())
                        queryResults.First().IsSelected = true;
                }
                // Raised once after the loop so views bound to SearchQueryResults re-read it after
                // the flags change.
                OnPropertyChanged("SearchQueryResults");
            }

            // For a replace both lists are set and old items are handled after new ones, so a lot
            // replaced by one with the same keys ends up unselected.
            if (e.OldItems != null) { 
                foreach (object item in e.OldItems)
                {
                    List<SearchQueryResult> queryResults = SearchQueryResults.Where(p => p.ItemNo == (item as SearchQueryResult).ItemNo && p.ProdOrderNumber == (item as SearchQueryResult).ProdOrderNumber).ToList();
                    if (queryResults.Any())
                        queryResults.First().IsSelected = false;
                }
                OnPropertyChanged("SearchQueryResults");
            }

        }

        #region Commands

        public ICommand ReopenPalletCommand
        {
            get
            {
                // Each read builds a new Command; its parameter is cast to SearchQueryResult
                // before being passed to the event.
                return new Command(e =>
                {
                    SearchQueryResult queryResult = (SearchQueryResult)e;
                    ReopenPallet?.Invoke(queryResult);
                });
            }
        }

        public ICommand SelectSalesOrderCommand
        {
            get
            {
                return new Command(e =>
                {
                    SearchQueryResult searchQueryResult = (SearchQueryResult)e;
                    SelectSalesOrder?.Invoke(searchQueryResult);
                });
            }
        }

        public ICommand UpdateQuantityToAddCommand
        {
            get
            {
                return new Command(e =>
                {
                    SearchQueryResult queryResult = (SearchQueryResult)e;
                    UpdateQuantityToAdd?.Invoke(queryResult);
                });
            }
        }

        #endregion
    }
}

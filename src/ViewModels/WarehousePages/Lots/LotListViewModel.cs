/*
 * Backs a list of lot headers from which the user picks one, reporting an empty list through
 * NoItems and a pick through ItemSelected.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.WELVAVEX.StoredProcedures;
using Xamarin.Forms;

namespace DorraTra.ViewModels.WarehousePages.Lots
{
    public class LotListViewModel : BaseViewModel
    {
        public LotListViewModel(List<LotHeader> _items)
        {
            // Goes through the property setter so NoItems is computed for the initial list, null
            // included.
            Items = _items;
        }
        #region Properties
        private List<LotHeader> items;
        public List<LotHeader> Items
        {
            get => items;
            set 
            {
                // Null and an empty list are treated alike, both setting NoItems to true.
                SetProperty(ref items, value);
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

        private LotHeader selectedLot = null;
        public LotHeader SelectedLot
        {
            get => selectedLot;
            set
            {
                // ItemSelected fires only for a non-null lot; setting null clears the selection
                // silently.
                SetProperty(ref selectedLot, value);
                if (value != null)
                {
                    ItemSelected?.Invoke(value);
                }
            }
        }

        private bool noItems;
        public bool NoItems
        {
            get => noItems;
            set => SetProperty(ref noItems, value);
        }

        public event ItemSelectedHandler ItemSelected;
        public delegate void ItemSelectedHandler(LotHeader lot);

        #endregion
    }
}

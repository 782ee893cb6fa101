/*
 * Loads inventory for one item. It is built from an Item or just an item number, and Search
 * requests that item's inventory by its No_ and stores the result in Inventory. Setting Inventory
 * derives NoInventory, which is true when the result, its QtyLocations list or that list's
 * contents are missing. IsBusy brackets the fetch and is cleared in the finally block.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;
using DorraTra.Models.Data.API.Navision.AlmeviaRomania.Items.Inventory;

namespace DorraTra.ViewModels.SharedPages.Items
{
    public class ItemInventoryListViewModel : BaseViewModel
    {
        #region Data Bindings

        private Item item;
        public Item Item
        {
            get => item;
            set => SetProperty(ref item, value);
        }

        private Inventory inventory;
        public Inventory Inventory
        {
            get
            {
                return inventory;
            }
            set
            {
                SetProperty(ref inventory, value);

                // A response whose QtyLocations has zero entries counts as no inventory, the same
                // as a null response or a null list.
                if (value == null || value.QtyLocations == null || value.QtyLocations.Count == 0)
                {
                    NoInventory = true;
                    return;
                }
                else
                    NoInventory = false;

            }
        }

        private bool noInventory;
        public bool NoInventory
        {
            get => noInventory;
            set
            {
                SetProperty(ref noInventory, value);
            }
        }

        #endregion

        #region Constructors
        public ItemInventoryListViewModel(Item _item)
        {
            Item = _item;
        }
        public ItemInventoryListViewModel(string itemNo)
        {
            // Only No_ is filled, which is the only field Search reads; the other Item fields keep
            // their defaults.
            Item = new Item { No_ = itemNo };
        }
        #endregion

        #region Search
        public async Task Search()
        {
            try
            {
                IsBusy = true;

                // Clearing Inventory sets NoInventory true, so it is reset to false to hide the
                // empty state while the request runs.
                Inventory = null;
                NoInventory = false;

                Inventory = await new Request(Item.No_).GetResponseAsync();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

    }
}

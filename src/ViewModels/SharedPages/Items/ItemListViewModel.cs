/*
 * Shows a list of items, either supplied directly or, for a where-used lookup, fetched by
 * SearchWhereUsed for the item number given to the string constructor. The Items setter keeps
 * NoItems in step with emptiness, and the SelectedItem setter raises ItemSelected for non-null
 * selections. The where-used constructor sets IsBusy at once so the page shows loading before
 * SearchWhereUsed is called, and that call clears it in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;
using DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.Items.WhereUsed;
using Xamarin.CommunityToolkit.Helpers;
using DorraTra.Models.Data.API.Image.Post;
using Plugin.Media.Abstractions;

namespace DorraTra.ViewModels.SharedPages.Items
{
    public class ItemListViewModel : BaseViewModel
    {

        #region Event Setup
        public delegate void ItemSelectedHandler(Item Item);
        public event ItemSelectedHandler ItemSelected;
        #endregion

        #region Private Variables
        private string itemNoWhereUsed;
        public string ItemNoWhereUsed
        {
            get => itemNoWhereUsed;
            set => SetProperty(ref itemNoWhereUsed, value);
        }

        private List<Item> items;
        public List<Item> Items
        {
            get
            {
                return items;
            }
            set
            {
                SetProperty(ref items, value);

                // Null or zero items set NoItems true; any non-empty list sets it false.
                if (value == null || value.Count == 0)
                {
                    NoItems = true;
                    return;
                }
                else
                    NoItems = false;

            }
        }

        private Item selectedItem;
        public Item SelectedItem
        {
            get => selectedItem;
            set
            {
                SetProperty(ref selectedItem, value);

                if (value == null)
                    return;

                // Fires after the field is stored, so a handler that reads SelectedItem sees the
                // new value.
                ItemSelected?.Invoke(value);
            }
        }

        private bool noItems;
        public bool NoItems
        {
            get => noItems;
            set => SetProperty(ref noItems, value);
        }
        #endregion

        #region Constructors
        public ItemListViewModel(List<Item> _items)
        {
            this.Items = _items;
        }
        public ItemListViewModel(string itemNoWhereUsed)
        {
            ItemNoWhereUsed = itemNoWhereUsed;
            // Marks the view as busy before any request starts; only SearchWhereUsed clears it
            // again.
            IsBusy = true;

        }
        #endregion

        #region Search
        public async Task SearchWhereUsed()
        {
            try
            {
                IsBusy = true;

                // The null assignment sets NoItems true, which is then overridden so no empty
                // message appears during the fetch.
                Items = null;
                NoItems = false;

                // Asks for the items that use ItemNoWhereUsed; the result passes through the Items
                // setter, which decides NoItems.
                Items = await new Models.Data.API.Navision.Endpoints.AlmeviaRomania.Items.WhereUsed.Request(ItemNoWhereUsed).GetResponseAsync();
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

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

        private Models.Data.API.Navision.Tables.AlmeviaRomania.Item item;
        public Models.Data.API.Navision.Tables.AlmeviaRomania.Item Item
        {
            get => item;
            set => SetProperty(ref item, value);
        }

        private Models.Data.API.Navision.AlmeviaRomania.Items.Inventory.Inventory inventory;
        public Models.Data.API.Navision.AlmeviaRomania.Items.Inventory.Inventory Inventory
        {
            get
            {
                return inventory;
            }
            set
            {
                SetProperty(ref inventory, value);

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
        public ItemInventoryListViewModel(Models.Data.API.Navision.Tables.AlmeviaRomania.Item _item)
        {
            Item = _item;
        }
        public ItemInventoryListViewModel(string itemNo)
        {
            Item = new Models.Data.API.Navision.Tables.AlmeviaRomania.Item { No_ = itemNo };
        }
        #endregion

        #region Search
        public async Task Search()
        {
            try
            {
                IsBusy = true;

                Inventory = null;
                NoInventory = false;

                Inventory = await new Models.Data.API.Navision.AlmeviaRomania.Items.Inventory.Request(Item.No_).GetResponseAsync();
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

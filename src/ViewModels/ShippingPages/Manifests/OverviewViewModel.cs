/*
 * Lists the ship-to entries of orders for a set of location codes, ordered by customer and then by
 * ship-to code. A count and an empty flag are kept alongside the list for binding. Picking an
 * entry raises ItemSelected with it, but clearing the pick does not. Each call to LoadShipTosAsync
 * replaces the list with a fresh result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.Models.Data.API.Navision.Views;
using Xamarin.Forms;

namespace DorraTra.ViewModels.ShippingPages.Manifests
{
    public class OverviewViewModel : BaseViewModel
    {
        private string location;
        private string bin;
        private List<View_OrdersByShipToCode> shipTos;
        private View_OrdersByShipToCode selectedShipTo;
        private bool noItems;

        public string Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }
        public string Bin
        {
            get => bin;
            set => SetProperty(ref bin, value);
        }

        public List<View_OrdersByShipToCode> ShipTos
        {
            get => shipTos;
            set
            {
                SetProperty(ref shipTos, value);
                // ShipToCount is derived from ShipTos, so it is announced with every new list.
                // NoItems is true when the list is null or empty.
                OnPropertyChanged(nameof(ShipToCount));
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

        public View_OrdersByShipToCode SelectedShipTo
        {
            get => selectedShipTo;
            set
            {
                SetProperty(ref selectedShipTo, value);
                // A null pick is stored silently, without raising ItemSelected.
                if (value == null)
                    return;
                ItemSelected?.Invoke(value);
            }
        }

        /// <summary>
        /// Returns 0 while ShipTos is null, such as during a load.
        /// </summary>
        public int ShipToCount
        {
            get
            {
                if (ShipTos == null)
                {
                    return 0;
                }
                else
                {
                    return ShipTos.Count;
                }
            }
        }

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

        public delegate void ItemSelectedHandler(View_OrdersByShipToCode shipTo);

        public event ItemSelectedHandler ItemSelected;

        public async Task LoadShipTosAsync(List<string> locationCodes)
        {
            ShipTos = null;
            // The null assignment set NoItems to true through the setter, so it is reset here to
            // hide the empty message while the request runs.
            NoItems = false;

            // The location codes are passed to the request unchanged. The response must not be
            // null, since it is sorted directly.
            var list = await new Models.Data.API.Navision.Endpoints.AlmeviaRomania.OrdersByShipToCode.Request(locationCodes).GetResponseAsync();
            // Sorting by SellToCustomerNo and then ShipToCode keeps each customer's ship-tos
            // together. For example, customer A's codes X and Y both come before any entry for
            // customer B.
            ShipTos = list.OrderBy(m => m.SellToCustomerNo).ThenBy(m=>m.ShipToCode).ToList();

            if (ShipTos == null || ShipTos.Count == 0)
            {
                NoItems = true;
            }
            else
            {
                NoItems = false;
            }
        }
    }
}

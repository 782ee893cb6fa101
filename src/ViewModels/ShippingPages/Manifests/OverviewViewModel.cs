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
        private List<View_OrdersByShipToCode> palletHeaderNeedsMoved;
        private View_OrdersByShipToCode selectedQtyPart;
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

        public List<View_OrdersByShipToCode> PalletHeaderNeedsMoved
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

        public View_OrdersByShipToCode SelectedQtyPart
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


        private bool noSelectedItems = true;

        public bool NoSelectedItems
        {
            get => noSelectedItems;
            set => SetProperty(ref noSelectedItems, value);
        }

        public delegate void ItemSelectedHandler(View_OrdersByShipToCode QtyPart);

        public event ItemSelectedHandler ItemSelected;

        public async Task SearchBinAsync(List<string> locationCodes)
        {
            PalletHeaderNeedsMoved = null;
            NoItems = false;

            var list = await new Models.Data.API.Navision.Endpoints.AlmeviaRomania.OrdersByShipToCode.Request(locationCodes).GetResponseAsync();
            PalletHeaderNeedsMoved = list.OrderBy(m => m.SellToCustomerNo).ThenBy(m=>m.ShipToCode).ToList();

            if (PalletHeaderNeedsMoved == null || PalletHeaderNeedsMoved.Count == 0)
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

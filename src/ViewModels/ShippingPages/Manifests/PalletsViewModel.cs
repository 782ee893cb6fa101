using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DorraTra.Models.Data.API.TRO.Tables;
using Xamarin.Forms;

namespace DorraTra.ViewModels.ShippingPages.Manifests
{
    public class PalletsViewModel : BaseViewModel
    {


        private String searchText;
        private List<Shipment_Pallet_Header> palletHeaderNeedsMoved;
        private Shipment_Pallet_Header selectedQtyPart;
        private ObservableCollection<Shipment_Pallet_Header> selectedLots = new ObservableCollection<Shipment_Pallet_Header>();
        private bool noItems;
        private bool noSelectedItems = true;
        private bool isReadOnly = false;

        public readonly Shipment_Manifest_Header Shipment_Manifest_Header;



        public string CameraIcon
        {
            get
            {
                return "\uF030";
            }

        }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                SetProperty(ref searchText, value);


            }
        }
        public List<Shipment_Pallet_Header> PalletHeaderNeedsMoved
        {
            get { return palletHeaderNeedsMoved; }
            set
            {
                SetProperty(ref palletHeaderNeedsMoved, value);
                OnPropertyChanged("LotCount");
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
        public event ItemSelectedHandler ItemSelected;
        public delegate void ItemSelectedHandler(Shipment_Pallet_Header QtyPart);
        public Shipment_Pallet_Header SelectedQtyPart
        {
            get
            {
                return selectedQtyPart;
            }
            set
            {
                SetProperty(ref selectedQtyPart, value);
                if (value != null)
                {
                    ItemSelected?.Invoke(value);
                }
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


        public ObservableCollection<Shipment_Pallet_Header> SelectedLots
        {
            get { return selectedLots; }
            set
            {
                SetProperty(ref selectedLots, value);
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

        public bool NoItems
        {
            get { return noItems; }
            set { SetProperty(ref noItems, value); }
        }

        public bool NoSelectedItems
        {
            get { return noSelectedItems; }
            set { SetProperty(ref noSelectedItems, value); }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { SetProperty(ref isReadOnly, value); }
        }
        public event ItemSelectedHandler ReopenPallet;
        public ICommand ReopenPalletCommand
        {
            get
            {
                return new Command((e) =>
                {
                    var location = (Shipment_Pallet_Header)e;
                    ReopenPallet?.Invoke(location);
                });
            }
        }



        public PalletsViewModel(Shipment_Manifest_Header shipment_Manifest_Header)
        {
            this.Shipment_Manifest_Header = shipment_Manifest_Header;
            SelectedLots.CollectionChanged += SelectedLots_CollectionChanged;
            if (Shipment_Manifest_Header.ManifestStatus != ManifestStatus.Open && Shipment_Manifest_Header.ManifestStatus != ManifestStatus.Rejected)
            {
                IsReadOnly = true;
            }

        }

        private void SelectedLots_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedLots == null || SelectedLots.Count == 0)
            {
                NoSelectedItems = true;
            }
            else
            {
                NoSelectedItems = false;
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    PalletHeaderNeedsMoved.Where(p => p.DocumentNo == (item as Shipment_Pallet_Header).DocumentNo).First().IsSelected = true;
                }
                OnPropertyChanged("PalletHeaderNeedsMoved");
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    PalletHeaderNeedsMoved.Where(p => p.DocumentNo == (item as Shipment_Pallet_Header).DocumentNo).First().IsSelected = false;
                }
                OnPropertyChanged("PalletHeaderNeedsMoved");
            }

        }
        public async Task SearchBinAsync()
        {
            PalletHeaderNeedsMoved = null;
            NoItems = false;
            SelectedLots.Clear();
            var storageBins = await new Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.GetByManifestID.Request(Shipment_Manifest_Header.DocumentNo).GetResponseAsync();
            PalletHeaderNeedsMoved = storageBins.OrderByDescending(m => m.CreatedDateTime).ToList();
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

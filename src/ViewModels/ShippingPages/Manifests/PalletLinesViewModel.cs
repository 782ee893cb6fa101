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
    public class PalletLinesViewModel : BaseViewModel
    {


        private String searchText;
        private List<Shipment_Pallet_Line> palletHeaderNeedsMoved;
        private Shipment_Pallet_Line selectedQtyPart;
        private ObservableCollection<Shipment_Pallet_Line> selectedLots = new ObservableCollection<Shipment_Pallet_Line>();
        private bool noItems;
        private bool noSelectedItems = true;
        private bool isReadOnly = false;

        public readonly Shipment_Pallet_Header Shipment_Pallet_Header;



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
        public List<Shipment_Pallet_Line> PalletHeaderNeedsMoved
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
        public delegate void ItemSelectedHandler(Shipment_Pallet_Line QtyPart);
        public Shipment_Pallet_Line SelectedQtyPart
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


        public ObservableCollection<Shipment_Pallet_Line> SelectedLots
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
        public event ItemSelectedHandler DeleteLine;
        public ICommand DeleteLineCommand
        {
            get
            {
                return new Command((e) =>
                {
                    var location = (Shipment_Pallet_Line)e;
                    DeleteLine?.Invoke(location);
                });
            }
        }



        public PalletLinesViewModel(Shipment_Pallet_Header shipment_Pallet_Header)
        {
            this.Shipment_Pallet_Header = shipment_Pallet_Header;
            SelectedLots.CollectionChanged += SelectedLots_CollectionChanged;
            if (Shipment_Pallet_Header.PalletStatus != PalletStatus.Open)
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
                    PalletHeaderNeedsMoved.Where(p => p.RecordID == (item as Shipment_Pallet_Line).RecordID).First().IsSelected = true;
                }
                OnPropertyChanged("PalletHeaderNeedsMoved");
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    PalletHeaderNeedsMoved.Where(p => p.RecordID == (item as Shipment_Pallet_Line).RecordID).First().IsSelected = false;
                }
                OnPropertyChanged("PalletHeaderNeedsMoved");
            }

        }
        public async Task SearchBinAsync()
        {
            PalletHeaderNeedsMoved = null;
            NoItems = false;
            SelectedLots.Clear();
            var storageBins = await new Models.Data.API.TRO.Endpoints.ShipmentPalletLine.GetByPalletID.Request(Shipment_Pallet_Header.DocumentNo).GetResponseAsync();
            PalletHeaderNeedsMoved = storageBins.OrderByDescending(m => m.RecordID).ToList();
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

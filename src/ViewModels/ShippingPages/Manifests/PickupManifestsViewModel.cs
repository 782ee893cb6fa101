using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.ShippingManifest.Status;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader;
using DorraTra.Models.Data.API.TRO.Tables;
using Xamarin.Forms;

namespace DorraTra.ViewModels.ShippingPages.Manifests
{
    public class PickupManifestsViewModel : BaseViewModel
    {

        private String location;
        private String bin;

        private String searchText;
        private List<Shipment_Manifest_Header> palletHeaderNeedsMoved;
        private Shipment_Manifest_Header selectedQtyPart;
        private ObservableCollection<Shipment_Manifest_Header> selectedLots = new ObservableCollection<Shipment_Manifest_Header>();
        private bool noItems;
        private bool noSelectedItems = true;

        public String Location
        {
            get { return location; }
            set
            {
                SetProperty(ref location, value);
            }
        }
        public String Bin
        {
            get { return bin; }
            set
            {
                SetProperty(ref bin, value);
            }
        }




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
        public List<Shipment_Manifest_Header> PalletHeaderNeedsMoved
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
        public delegate void ItemSelectedHandler(Shipment_Manifest_Header QtyPart);
        public Shipment_Manifest_Header SelectedQtyPart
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


        public ObservableCollection<Shipment_Manifest_Header> SelectedLots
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
        public event ItemSelectedHandler PickupItem;
        public ICommand PickupManifestCommand
        {
            get
            {
                return new Command((e) =>
                {
                    var location = (Shipment_Manifest_Header)e;
                    PickupItem?.Invoke(location);
                });
            }
        }



        public PickupManifestsViewModel()
        {
            SelectedLots.CollectionChanged += SelectedLots_CollectionChanged;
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
                    PalletHeaderNeedsMoved.Where(p => p.DocumentNo == (item as Shipment_Manifest_Header).DocumentNo).First().IsSelected = true;
                }
                OnPropertyChanged("PalletHeaderNeedsMoved");
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    PalletHeaderNeedsMoved.Where(p => p.DocumentNo == (item as Shipment_Manifest_Header).DocumentNo).First().IsSelected = false;
                }
                OnPropertyChanged("PalletHeaderNeedsMoved");
            }

        }
        public async Task SearchBinAsync(String company)
        {
            PalletHeaderNeedsMoved = null;
            NoItems = false;
            SelectedLots.Clear();
            var storageBins = await new  Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.ByStatus.Pickup.Request(company).GetResponseAsync();
            var temp = storageBins.OrderBy(m => m.ManifestStatusDateTime).ToList();
            if (temp.Any())
            {
               var result =  await new DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.ShippingManifest.Status.Request(temp.Select(t=>t.DocumentNo).Distinct().ToList()).GetResponseAsync();
                foreach (var item in temp)
                {
                    if (result.Where(r => r.DocumentNo == item.DocumentNo).Any())
                    {
                        var res = result.Where(r => r.DocumentNo == item.DocumentNo).First();
                        if (res.PackingHeader !=null)
                        {
                            item.Carrier = res.PackingHeader.Carrier;
                            item.CarrierRef= res.PackingHeader.CarrierRef;
                            item.PickupDate= res.PackingHeader.PickupDate;
                        }
                    }
                }
            }
            PalletHeaderNeedsMoved = temp;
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

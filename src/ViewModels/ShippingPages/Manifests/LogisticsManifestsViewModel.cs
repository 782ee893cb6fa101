using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.Models.Data.API.TRO.Endpoints.ShipmentManifestHeader;
using Xamarin.Forms;

namespace DorraTra.ViewModels.ShippingPages.Manifests
{
    public class LogisticsManifestsViewModel : BaseViewModel
    {
        private string location;
        private string bin;
        private string searchText;
        private List<Shipment_Manifest_Header> palletHeaderNeedsMoved;
        private Shipment_Manifest_Header selectedQtyPart;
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

        public string CameraIcon => "\uf030";
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        public List<Shipment_Manifest_Header> PalletHeaderNeedsMoved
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

        public Shipment_Manifest_Header SelectedQtyPart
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

        public delegate void ItemSelectedHandler(Shipment_Manifest_Header QtyPart);

        public event ItemSelectedHandler ItemSelected;
        public event ItemSelectedHandler EditItem;

        private ObservableCollection<Shipment_Manifest_Header> selectedLots = new ObservableCollection<Shipment_Manifest_Header>();

        public ObservableCollection<Shipment_Manifest_Header> SelectedLots
        {
            get => selectedLots;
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
            get => noItems;
            set => SetProperty(ref noItems, value);
        }


        private bool noSelectedItems = true;

        public bool NoSelectedItems
        {
            get => noSelectedItems;
            set => SetProperty(ref noSelectedItems, value);
        }

        public LogisticsManifestsViewModel(){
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
                OnPropertyChanged(nameof(PalletHeaderNeedsMoved));
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    PalletHeaderNeedsMoved.Where(p => p.DocumentNo == (item as Shipment_Manifest_Header).DocumentNo).First().IsSelected = false;
                }
                OnPropertyChanged(nameof(PalletHeaderNeedsMoved));
            }
        }

        public ICommand EditManifestCommand
        {
            get
            {
                return new Command((e) =>
                {
                    Shipment_Manifest_Header t = (Shipment_Manifest_Header)e;

                    EditItem?.Invoke(t);

                });
            }
        }

        public async Task SearchBinAsync(string company)
        {
            PalletHeaderNeedsMoved = null;
            NoItems = false;

            SelectedLots.Clear();
            var list = await new Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.ByStatus.Logistics.Request(company).GetResponseAsync();
            PalletHeaderNeedsMoved = list.OrderBy(m => m.ManifestStatusDateTime).ToList();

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

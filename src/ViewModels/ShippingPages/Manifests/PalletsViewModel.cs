/*
 * Backs the list of pallets on one shipment manifest: it fetches them by the manifest's
 * DocumentNo, shows the newest CreatedDateTime first, and mirrors the user's multi-selection onto
 * each pallet's IsSelected flag. The SelectedPallets collection is the input for selection; its
 * change handler updates NoSelectedItems and the flags, matching pallets by DocumentNo. Tapping a
 * pallet raises ItemSelected and the reopen command raises ReopenPallet, leaving the real work to
 * the subscriber. Editing is allowed only while the manifest passed to the constructor is Open or
 * Rejected.
 */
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
        private List<Shipment_Pallet_Header> pallets;
        private Shipment_Pallet_Header selectedPallet;
        private ObservableCollection<Shipment_Pallet_Header> selectedPallets = new ObservableCollection<Shipment_Pallet_Header>();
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
        public List<Shipment_Pallet_Header> Pallets
        {
            get { return pallets; }
            set
            {
                SetProperty(ref pallets, value);
                // PalletCount is derived, so its change is raised here each time the list is
                // replaced.
                OnPropertyChanged("PalletCount");
                // A null list is treated the same as an empty one for NoItems.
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
        public delegate void ItemSelectedHandler(Shipment_Pallet_Header pallet);
        public Shipment_Pallet_Header SelectedPallet
        {
            get
            {
                return selectedPallet;
            }
            set
            {
                SetProperty(ref selectedPallet, value);
                // Only a non-null pallet raises ItemSelected, so resetting SelectedPallet to null
                // is silent.
                if (value != null)
                {
                    ItemSelected?.Invoke(value);
                }
            }
        }

        public int PalletCount
        {
            get
            {
                if (Pallets == null)
                {
                    return 0;
                }
                else
                {
                    return Pallets.Count;
                }


            }
        }


        public ObservableCollection<Shipment_Pallet_Header> SelectedPallets
        {
            get { return selectedPallets; }
            set
            {
                SetProperty(ref selectedPallets, value);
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
                // A new Command is built on each read; its parameter is cast to
                // Shipment_Pallet_Header, so another type throws and null reaches ReopenPallet as
                // null.
                return new Command((e) =>
                {
                    var pallet = (Shipment_Pallet_Header)e;
                    ReopenPallet?.Invoke(pallet);
                });
            }
        }



        public PalletsViewModel(Shipment_Manifest_Header shipment_Manifest_Header)
        {
            this.Shipment_Manifest_Header = shipment_Manifest_Header;
            SelectedPallets.CollectionChanged += SelectedPallets_CollectionChanged;
            // Both tests must hold to lock the list: an Open or a Rejected manifest stays
            // editable, every other status makes the pallets read-only. The status is checked only
            // here.
            if (Shipment_Manifest_Header.ManifestStatus != ManifestStatus.Open && Shipment_Manifest_Header.ManifestStatus != ManifestStatus.Rejected)
            {
                IsReadOnly = true;
            }

        }

        private void SelectedPallets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Recomputed on each change, including the Reset raised by Clear, which carries no old
            // items.
            if (SelectedPallets == null || SelectedPallets.Count == 0)
            {
                NoSelectedItems = true;
            }
            else
            {
                NoSelectedItems = false;
            }
            // Example: selecting a pallet puts it in NewItems and sets IsSelected on the Pallets
            // entry with the same DocumentNo; deselecting the last one puts it in OldItems, clears
            // its flag and turns NoSelectedItems true.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    // First throws when Pallets is null or holds no pallet with that DocumentNo.
                    Pallets.Where(p => p.DocumentNo == (item as Shipment_Pallet_Header).DocumentNo).First().IsSelected = true;
                }
                // The List itself raises nothing, so bindings on Pallets are told to re-read it
                // after the flags change.
                OnPropertyChanged("Pallets");
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    Pallets.Where(p => p.DocumentNo == (item as Shipment_Pallet_Header).DocumentNo).First().IsSelected = false;
                }
                OnPropertyChanged("Pallets");
            }

        }
        public async Task LoadPalletsAsync()
        {
            // The setter sets NoItems to true for the null list; the next line resets it so the
            // empty state is hidden during the request.
            Pallets = null;
            NoItems = false;
            // Clear raises a Reset with no old items, so only NoSelectedItems changes here; the
            // old pallets' flags stay as they were until the list is replaced.
            SelectedPallets.Clear();
            var list = await new Models.Data.API.TRO.Endpoints.ShipmentPalletHeader.GetByManifestID.Request(Shipment_Manifest_Header.DocumentNo).GetResponseAsync();
            // Newest first by CreatedDateTime; ties keep the order the request returned, since
            // OrderByDescending is a stable sort.
            Pallets = list.OrderByDescending(m => m.CreatedDateTime).ToList();
            if (Pallets == null || Pallets.Count == 0)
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

/*
 * Backs the list of shipment manifests waiting for pickup for one company. Loading takes two
 * requests: the first returns the pickup manifests, sorted oldest ManifestStatusDateTime first,
 * and a status request sent with their distinct document numbers supplies carrier, carrier
 * reference and pickup date, which are copied onto each matching manifest before the list is
 * published. Selection works through the SelectedManifests collection, whose handler drives
 * NoSelectedItems and each manifest's IsSelected flag, matched by DocumentNo. Tapping raises
 * ItemSelected and the pickup command raises PickupItem for a subscriber to act on.
 */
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
        private List<Shipment_Manifest_Header> manifests;
        private Shipment_Manifest_Header selectedManifest;
        private ObservableCollection<Shipment_Manifest_Header> selectedManifests = new ObservableCollection<Shipment_Manifest_Header>();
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
        public List<Shipment_Manifest_Header> Manifests
        {
            get { return manifests; }
            set
            {
                SetProperty(ref manifests, value);
                // ManifestCount is computed from the list, so it is announced here whenever the
                // list is swapped.
                OnPropertyChanged("ManifestCount");
                // Null and empty lists both set NoItems.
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
        public delegate void ItemSelectedHandler(Shipment_Manifest_Header manifest);
        public Shipment_Manifest_Header SelectedManifest
        {
            get
            {
                return selectedManifest;
            }
            set
            {
                SetProperty(ref selectedManifest, value);
                // ItemSelected fires only for a real manifest, so setting SelectedManifest back to
                // null raises nothing.
                if (value != null)
                {
                    ItemSelected?.Invoke(value);
                }
            }
        }

        public int ManifestCount
        {
            get
            {
                if (Manifests == null)
                {
                    return 0;
                }
                else
                {
                    return Manifests.Count;
                }


            }
        }


        public ObservableCollection<Shipment_Manifest_Header> SelectedManifests
        {
            get { return selectedManifests; }
            set
            {
                SetProperty(ref selectedManifests, value);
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
                // Each read returns a new Command; the cast throws for a parameter that is not a
                // Shipment_Manifest_Header, and null is passed on to PickupItem unchanged.
                return new Command((e) =>
                {
                    var manifest = (Shipment_Manifest_Header)e;
                    PickupItem?.Invoke(manifest);
                });
            }
        }



        public PickupManifestsViewModel()
        {
            // There is no header and no read-only flag here; the constructor only hooks the
            // selection handler to the collection created with the field.
            SelectedManifests.CollectionChanged += SelectedManifests_CollectionChanged;
        }

        private void SelectedManifests_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Recomputed on every change, so the Reset from Clear, which lists no old items, still
            // sets NoSelectedItems to true.
            if (SelectedManifests == null || SelectedManifests.Count == 0)
            {
                NoSelectedItems = true;
            }
            else
            {
                NoSelectedItems = false;
            }
            // Example: adding one manifest to SelectedManifests sets IsSelected on the Manifests
            // entry with the same DocumentNo; a Replace carries both NewItems and OldItems, so one
            // flag is set and another cleared.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    // First throws if Manifests is null or holds no manifest with that DocumentNo.
                    Manifests.Where(p => p.DocumentNo == (item as Shipment_Manifest_Header).DocumentNo).First().IsSelected = true;
                }
                // A List raises no change events, so bindings on Manifests are told to re-read it
                // after the flags change.
                OnPropertyChanged("Manifests");
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    Manifests.Where(p => p.DocumentNo == (item as Shipment_Manifest_Header).DocumentNo).First().IsSelected = false;
                }
                OnPropertyChanged("Manifests");
            }

        }
        public async Task LoadManifestsAsync(String company)
        {
            // The setter sets NoItems to true for the null list, and the next line resets it so
            // the empty state is hidden while the requests run.
            Manifests = null;
            NoItems = false;
            SelectedManifests.Clear();
            var pickupManifests = await new  Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.ByStatus.Pickup.Request(company).GetResponseAsync();
            // Oldest first: status times 09:00, 08:00, 10:00 are listed as 08:00, 09:00, 10:00.
            var sortedManifests = pickupManifests.OrderBy(m => m.ManifestStatusDateTime).ToList();
            // With no pickup manifests the status request is skipped and the empty list is
            // published, which sets NoItems.
            if (sortedManifests.Any())
            {
               // Distinct sends each document number once, even when two manifests share it; both
               // then read the same result entry.
               var result =  await new DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.ShippingManifest.Status.Request(sortedManifests.Select(t=>t.DocumentNo).Distinct().ToList()).GetResponseAsync();
                foreach (var item in sortedManifests)
                {
                    // A manifest with no entry in the status result keeps the Carrier, CarrierRef
                    // and PickupDate it came with.
                    if (result.Where(r => r.DocumentNo == item.DocumentNo).Any())
                    {
                        // If the result holds several entries for one DocumentNo, only the first
                        // is used.
                        var res = result.Where(r => r.DocumentNo == item.DocumentNo).First();
                        // A result without a PackingHeader is skipped, leaving the manifest's
                        // fields unchanged.
                        if (res.PackingHeader !=null)
                        {
                            item.Carrier = res.PackingHeader.Carrier;
                            item.CarrierRef= res.PackingHeader.CarrierRef;
                            item.PickupDate= res.PackingHeader.PickupDate;
                        }
                    }
                }
            }
            // The carrier fields are filled in before the list is handed to Manifests, so the list
            // is complete when it reaches the bindings.
            Manifests = sortedManifests;
            if (Manifests == null || Manifests.Count == 0)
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

/*
 * Shows the manifests returned by the logistics status request, oldest status time first. It keeps
 * two records of the selection in step: the SelectedManifests collection and the IsSelected flag
 * on each manifest in Manifests. Adding to or removing from SelectedManifests runs a handler that
 * sets the matching flags by DocumentNo and refreshes NoSelectedItems. Taps go out through
 * ItemSelected and edit requests through EditItem. LoadManifestsAsync empties both the list and
 * the selection before fetching.
 */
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
        private List<Shipment_Manifest_Header> manifests;
        private Shipment_Manifest_Header selectedManifest;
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

        public List<Shipment_Manifest_Header> Manifests
        {
            get => manifests;
            set
            {
                SetProperty(ref manifests, value);
                // ManifestCount is computed from Manifests, so its change is announced with each
                // new list. NoItems is true for both null and empty.
                OnPropertyChanged(nameof(ManifestCount));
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

        public Shipment_Manifest_Header SelectedManifest
        {
            get => selectedManifest;
            set
            {
                SetProperty(ref selectedManifest, value);
                // Null is stored without raising ItemSelected.
                if (value == null)
                    return;
                ItemSelected?.Invoke(value);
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

        public delegate void ItemSelectedHandler(Shipment_Manifest_Header manifest);

        public event ItemSelectedHandler ItemSelected;
        public event ItemSelectedHandler EditItem;

        /// <summary>
        /// The constructor attaches the CollectionChanged handler to this initial collection only.
        /// A collection assigned through the setter gets no handler, so after such an assignment
        /// only its count at that moment is reflected in NoSelectedItems.
        /// </summary>
        private ObservableCollection<Shipment_Manifest_Header> selectedManifests = new ObservableCollection<Shipment_Manifest_Header>();

        public ObservableCollection<Shipment_Manifest_Header> SelectedManifests
        {
            get => selectedManifests;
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
            get => noItems;
            set => SetProperty(ref noItems, value);
        }


        /// <summary>
        /// Starts true to match the empty initial selection.
        /// </summary>
        private bool noSelectedItems = true;

        public bool NoSelectedItems
        {
            get => noSelectedItems;
            set => SetProperty(ref noSelectedItems, value);
        }

        public LogisticsManifestsViewModel(){
           SelectedManifests.CollectionChanged += SelectedManifests_CollectionChanged;
        }

        private void SelectedManifests_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedManifests == null || SelectedManifests.Count == 0)
            {
                NoSelectedItems = true;
            }
            else
            {
                NoSelectedItems = false;
            }

            // Matching by DocumentNo rather than by reference lets an item from another list mark
            // the copy shown here. Each added or removed item needs a manifest with the same
            // DocumentNo in a non-null Manifests, or First throws. Clear raises a Reset whose
            // NewItems and OldItems are null, so both loops are skipped in that case.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    Manifests.Where(p => p.DocumentNo == (item as Shipment_Manifest_Header).DocumentNo).First().IsSelected = true;
                }
                // The list reference has not changed, so Manifests is announced again to make
                // bindings re-read the IsSelected flags that were changed in place.
                OnPropertyChanged(nameof(Manifests));
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    Manifests.Where(p => p.DocumentNo == (item as Shipment_Manifest_Header).DocumentNo).First().IsSelected = false;
                }
                OnPropertyChanged(nameof(Manifests));
            }
        }

        public ICommand EditManifestCommand
        {
            get
            {
                // A new Command is built on each read. The parameter must be a
                // Shipment_Manifest_Header or null: null reaches EditItem as null, and any other
                // type throws on the cast.
                return new Command((e) =>
                {
                    Shipment_Manifest_Header manifest = (Shipment_Manifest_Header)e;

                    EditItem?.Invoke(manifest);

                });
            }
        }

        public async Task LoadManifestsAsync(string company)
        {
            // Nulling the list makes the setter set NoItems to true, so it is then forced back to
            // false. While loading, neither the list nor the empty message is shown.
            Manifests = null;
            NoItems = false;

            // Runs after Manifests is nulled. This works because Clear raises a Reset, which skips
            // the DocumentNo lookups in the handler.
            SelectedManifests.Clear();
            var list = await new Models.Data.API.TRO.Endpoints.ShipmentManifestHeader.ByStatus.Logistics.Request(company).GetResponseAsync();
            // The response must not be null, since OrderBy is applied to it directly. Ascending
            // ManifestStatusDateTime puts the oldest status change first.
            Manifests = list.OrderBy(m => m.ManifestStatusDateTime).ToList();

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

/*
 * Backs the list of lines on one shipment pallet: it fetches the pallet's lines by the header's
 * DocumentNo, shows them highest RecordID first, and tracks which lines the user has picked. Picks
 * arrive through the SelectedPalletLines collection, whose change handler copies each add or
 * remove onto the matching line's IsSelected flag and keeps NoSelectedItems in step. Tapping a
 * line and the delete command do no work here; they only raise ItemSelected or DeleteLine for a
 * subscriber to handle. The header is fixed at construction and decides once whether the list is
 * read-only.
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
    public class PalletLinesViewModel : BaseViewModel
    {


        private String searchText;
        private List<Shipment_Pallet_Line> palletLines;
        private Shipment_Pallet_Line selectedPalletLine;
        private ObservableCollection<Shipment_Pallet_Line> selectedPalletLines = new ObservableCollection<Shipment_Pallet_Line>();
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
        public List<Shipment_Pallet_Line> PalletLines
        {
            get { return palletLines; }
            set
            {
                SetProperty(ref palletLines, value);
                // PalletLineCount is computed from the list, so its change has to be announced by
                // hand whenever the list is swapped.
                OnPropertyChanged("PalletLineCount");
                // A null list counts as empty, so clearing the list shows the no-items state.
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
        public delegate void ItemSelectedHandler(Shipment_Pallet_Line palletLine);
        public Shipment_Pallet_Line SelectedPalletLine
        {
            get
            {
                return selectedPalletLine;
            }
            set
            {
                SetProperty(ref selectedPalletLine, value);
                // Setting null only stores the value; ItemSelected fires just for a real line, so
                // resetting the selection does not run the handler again.
                if (value != null)
                {
                    ItemSelected?.Invoke(value);
                }
            }
        }

        public int PalletLineCount
        {
            get
            {
                if (PalletLines == null)
                {
                    return 0;
                }
                else
                {
                    return PalletLines.Count;
                }


            }
        }


        public ObservableCollection<Shipment_Pallet_Line> SelectedPalletLines
        {
            get { return selectedPalletLines; }
            set
            {
                SetProperty(ref selectedPalletLines, value);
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
                // Each read builds a new Command; the parameter is cast to Shipment_Pallet_Line,
                // so any other type throws and a null parameter reaches DeleteLine as null.
                return new Command((e) =>
                {
                    var line = (Shipment_Pallet_Line)e;
                    DeleteLine?.Invoke(line);
                });
            }
        }



        public PalletLinesViewModel(Shipment_Pallet_Header shipment_Pallet_Header)
        {
            this.Shipment_Pallet_Header = shipment_Pallet_Header;
            // Subscribes to the collection created with the field; changes to it drive the
            // IsSelected sync in the handler below.
            SelectedPalletLines.CollectionChanged += SelectedPalletLines_CollectionChanged;
            // Any status other than Open makes the lines read-only; the status is read only here,
            // so a later change on the header is not picked up.
            if (Shipment_Pallet_Header.PalletStatus != PalletStatus.Open)
            {
                IsReadOnly = true;
            }

        }

        private void SelectedPalletLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Recomputed from the collection on every change, so a Clear, which reports no old
            // items, still sets NoSelectedItems to true.
            if (SelectedPalletLines == null || SelectedPalletLines.Count == 0)
            {
                NoSelectedItems = true;
            }
            else
            {
                NoSelectedItems = false;
            }
            // Example: adding the line with RecordID 7 puts it in NewItems, so the PalletLines
            // entry with RecordID 7 gets IsSelected true; a Replace carries both NewItems and
            // OldItems and runs both blocks.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    // Lines are matched by RecordID rather than by reference; First throws if
                    // PalletLines is null or holds no line with that RecordID.
                    PalletLines.Where(p => p.RecordID == (item as Shipment_Pallet_Line).RecordID).First().IsSelected = true;
                }
                // A List raises no change events of its own, so bindings on PalletLines are told
                // to re-read it after the flags change.
                OnPropertyChanged("PalletLines");
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    PalletLines.Where(p => p.RecordID == (item as Shipment_Pallet_Line).RecordID).First().IsSelected = false;
                }
                OnPropertyChanged("PalletLines");
            }

        }
        public async Task LoadPalletLinesAsync()
        {
            // Nulling the list sets NoItems through the setter; the next line clears it again so
            // nothing shows as empty while the request is pending.
            PalletLines = null;
            NoItems = false;
            // Clear reports a Reset with no old items, so the handler only updates NoSelectedItems
            // and leaves the old lines' IsSelected flags untouched; those lines are replaced right
            // after.
            SelectedPalletLines.Clear();
            var list = await new Models.Data.API.TRO.Endpoints.ShipmentPalletLine.GetByPalletID.Request(Shipment_Pallet_Header.DocumentNo).GetResponseAsync();
            // Highest RecordID first: IDs 3, 9, 5 come out as 9, 5, 3.
            PalletLines = list.OrderByDescending(m => m.RecordID).ToList();
            if (PalletLines == null || PalletLines.Count == 0)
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

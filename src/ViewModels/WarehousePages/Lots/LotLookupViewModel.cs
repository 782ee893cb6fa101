/*
 * Searches lots by scanned or typed text and passes the outcome to the page through events:
 * NoResults for none, ItemSelected through the Lot setter for exactly one, MultipleResults for
 * several, and Error for a failed request. Entry mode toggles between a scanner field and a
 * keyboard field, and the toggle button's glyph follows the mode. IsBusy and Uploading together
 * drive two computed busy flags that have no notification of their own. Search therefore raises
 * BusyLoading by hand each time it changes IsBusy.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DorraTra.Models;
using DorraTra.Models.Data.API.WELVAVEX.Endpoints.Lots;
using DorraTra.Models.Data.API.WELVAVEX.StoredProcedures;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace DorraTra.ViewModels.WarehousePages.Lots
{
    public class LotLookupViewModel : BaseViewModel
    {
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;

        public LotLookupViewModel()
        {
            
        }

        #region Properties

        private string searchText;
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        private bool scannerEntryVisible = true;
        /// <summary>
        /// Scanner and keyboard visibility start opposite and are flipped together, so one entry is
        /// shown at a time.
        /// </summary>
        public bool ScannerEntryVisible
        {
            get => scannerEntryVisible;
            set => SetProperty(ref scannerEntryVisible, value);
        }
        private bool keyboardEntryVisible = false;
        public bool KeyboardEntryVisible
        {
            get => keyboardEntryVisible;
            set => SetProperty(ref keyboardEntryVisible, value);
        }

        private string buttonText = "\uF02A";
        public string ButtonText
        {
            get => buttonText;
            set => SetProperty(ref buttonText, value);
        }

        private string spinnerText;
        public string SpinnerText
        {
            get => spinnerText;
            set => SetProperty(ref spinnerText, value);
        }

        public string CameraIcon => "\uF030";

        private List<LotHeader> lots;
        public List<LotHeader> Lots
        {
            get => lots;
            set => SetProperty(ref lots, value);
        }

        private LotHeader lot = null;
        public LotHeader Lot
        {
            get => lot;
            set
            {
                // DetailsVisible follows whether a lot is set; ItemSelected fires only after a
                // non-null lot is stored.
                if (value == null)
                {
                    DetailsVisible = false;
                }
                else
                {
                    DetailsVisible = true;
                }

                SetProperty(ref lot, value);
                if (value != null)
                {
                    ItemSelected?.Invoke();
                }
            }
        }

        private bool detailsVisible = false;
        public bool DetailsVisible
        {
            get => detailsVisible;
            set => SetProperty(ref detailsVisible, value);
        }

        public Command SwitchVisibility
        {
            // A new Command is built on every read of the property.
            get => new Command(() => 
            { 
                ScannerEntryVisible = !ScannerEntryVisible; 
                KeyboardEntryVisible = !KeyboardEntryVisible;

                if (ScannerEntryVisible)
                {
                    ButtonText = "\uF02A";
                }
                else
                {
                    ButtonText = "\uF11C";
                }
            });
        }


        public event NoResultsAction NoResults;
        public event MultipleResultsAction MultipleResults;
        public event ItemSelectedAction ItemSelected;
        public event ErrorAction Error;
        public delegate void NoResultsAction();
        public delegate void MultipleResultsAction(List<LotHeader> Lots);
        public delegate void ItemSelectedAction();
        public delegate void ErrorAction(string message);

        private bool uploading;
        public bool Uploading
        {
            get => uploading;
            set => SetProperty(ref uploading, value);
        }
        /// <summary>
        /// Both flags are computed, so any change to IsBusy or Uploading needs a manual
        /// OnPropertyChanged for them to refresh.
        /// </summary>
        public bool BusyLoading => IsBusy && !Uploading;
        public bool BusyUploading => IsBusy && Uploading;

        #endregion


        public async Task Search()
        {
            // Clears the previous result first; setting Lot to null also hides the details.
            Uploading = false;

            IsBusy = true;
            OnPropertyChanged(nameof(BusyLoading));

            Lots = null;
            Lot = null;
            
            // The request captures the search text before the field is cleared for the next entry.
            var request = new DorraTra.Models.Data.API.WELVAVEX.Endpoints.Lots.GetLotHeaders.Request(SearchText);
            SearchText = "";
            try
            {
                Lots = await request.GetResponseAsync();
                // A non-OK status reports a server error and returns before the result dispatch
                // below, even if a list was parsed.
                if (request.StatusCode != HttpStatusCode.OK)
                {
                    IsBusy = false;
                    OnPropertyChanged(nameof(BusyLoading));
                    // The message comes from the localization resource manager by key.
                    Error?.Invoke(lrm.GetValue("ServerError"));
                    return;
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                OnPropertyChanged(nameof(BusyLoading));
                Error?.Invoke(lrm.GetValue("ErrorParsingResponse"));
                return;
            }
            finally
            {
                // Runs on every path, including the early returns, so the busy state is cleared
                // and announced each time.
                IsBusy = false;
                OnPropertyChanged(nameof(BusyLoading));
            }

            // With Lots null no event is raised. With one lot, assigning Lot shows the details and
            // fires ItemSelected.
            if (Lots != null)
            {
                if (Lots.Count == 0)
                {
                    NoResults?.Invoke();
                }
                if (Lots.Count == 1)
                {
                    Lot = Lots.First();
                }
                if (Lots.Count > 1)
                {
                    MultipleResults?.Invoke(Lots);
                }
            }
        }

        public async Task<string> MoveLot(string newLocation)
        {
            try
            {
                IsBusy = true;

                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

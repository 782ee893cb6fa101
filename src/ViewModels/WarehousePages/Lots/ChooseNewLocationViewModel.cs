/*
 * Moves a set of chosen lots to a new bin by rewriting each lot's pallet header through the
 * production or packing endpoints, using the views and lot lines passed in at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.Models.Data.API.WELVAVEX.Endpoints.PackOrderPalletHeader;
using DorraTra.Models.Data.API.WELVAVEX.Endpoints.ProdOrderPalletHeader;
using DorraTra.Models.Data.API.WELVAVEX.StoredProcedures;
using DorraTra.Models.Data.API.WELVAVEX.Views;
using Xamarin.Forms;

namespace DorraTra.ViewModels.WarehousePages.Lots
{
    public class ChooseNewLocationViewModel : BaseViewModel
    {
        public ChooseNewLocationViewModel(List<LotLine> lotLines, List<View_Pallet_Header_NeedsMoved> _views)
        {
            LotLines = lotLines;
            views = _views;
        }


        #region Properties
        private List<LotLine> lotLines;
        private List<View_Pallet_Header_NeedsMoved> views;
        public List<LotLine> LotLines
        {
            get => lotLines;
            set => SetProperty(ref lotLines, value);
        }

        public string CameraIcon => "\uF030";
        #endregion

        /// <summary>
        /// For each view, the lot type comes from the first lot line whose PalletID equals the
        /// view's DocumentNo, and First throws when none matches. PROD and PACK headers are
        /// fetched, keep their current location with null turned into an empty string, take the new
        /// bin and are stamped with the logged-in username and local time; any other lot type is
        /// skipped. A failed update only flags an error, so the remaining lots are still attempted.
        /// The result is true only when no update reported failure.
        /// </summary>
        public async Task<bool> UpdateBinAsync(string newBin)
        {
            var hasError = false;
            foreach (var view in views)
            {
                var lotType = LotLines.Where(l=> l.PalletID == view.DocumentNo).First().LotType;
                if (lotType == "PROD")
                {
                    var header = (await new DorraTra.Models.Data.API.WELVAVEX.Endpoints.ProdOrderPalletHeader.GetByFilter.Request(view.DocumentNo).GetResponseAsync()).First();
                    header.CurrentLocation = header.CurrentLocation ?? "";
                    header.CurrentBin = newBin;
                    // Reads the username from the login response stored in the application
                    // properties under "loginResponse".
                    header.LastMovedUsername = (Application.Current.Properties["loginResponse"] as DorraTra.Models.Authenticate.Response).Username;
                    header.LastMovedDateTime = DateTime.Now;

                    if (!await new DorraTra.Models.Data.API.WELVAVEX.Endpoints.ProdOrderPalletHeader.Update.Request(header.DocumentNo, header).GetResponseAsync())
                    {
                        hasError = true;
                    }
                }
                else if (lotType == "PACK")
                {
                    var header = (await new DorraTra.Models.Data.API.WELVAVEX.Endpoints.PackOrderPalletHeader.GetByFilter.Request(view.DocumentNo).GetResponseAsync()).First();
                    header.CurrentLocation = header.CurrentLocation ?? "";
                    header.CurrentBin = newBin;
                    header.LastMovedUsername = (Application.Current.Properties["loginResponse"] as DorraTra.Models.Authenticate.Response).Username;
                    header.LastMovedDateTime = DateTime.Now;

                    if (!await new DorraTra.Models.Data.API.WELVAVEX.Endpoints.PackOrderPalletHeader.Update.Request(header.DocumentNo, header).GetResponseAsync())
                    {
                        hasError = true;
                    }
                }
            }

            return !hasError;
        }
    }
}

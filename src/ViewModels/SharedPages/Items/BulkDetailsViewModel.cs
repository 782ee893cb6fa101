/*
 * Wraps one bulk code details record given at construction so a details page can bind to it; the
 * BulkCodeDetails property goes through SetProperty when reassigned, like the other view models.
 */
using Xamarin.Forms;

using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;

namespace DorraTra.ViewModels.SharedPages.Items
{
    public class BulkDetailsViewModel : BaseViewModel
    {

        #region Private Variables

        private BulkCodeDetails bulkCodeDetails;
        public BulkCodeDetails BulkCodeDetails
        {
            get => bulkCodeDetails;
            set => SetProperty(ref bulkCodeDetails, value);
        }
        #endregion

        #region Constructors
        public BulkDetailsViewModel(BulkCodeDetails _bulkCodeDetails)
        {
            this.BulkCodeDetails = _bulkCodeDetails;
        }
        #endregion
    }
}

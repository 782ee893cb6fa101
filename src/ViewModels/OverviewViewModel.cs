/*
 * Defines the data shapes behind an overview dashboard: a plain result record whose counters are
 * all held as strings, and a tile view model. Each tile property raises change notification
 * through the base class's SetProperty, so bound tiles refresh when a header, value, font or color
 * is reassigned. The overview view model itself only exposes an asynchronous loader for that
 * record.
 */
using System.Threading.Tasks;
using DorraTra.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorraTra.ViewModels
{
    public class OverviewViewModel : BaseViewModel
    {
        public async Task<OverViewPageResults> GetData()
        {
            return null;
        }

        public OverviewViewModel()
        {
            
        }
    }

    /// <summary>
    /// Every counter is a string, matching the string type of a tile's ValueToDisplay.
    /// </summary>
    public class OverViewPageResults
    {
        public string BulkToPull { get; set; }
        public string FgToPutAway { get; set; }
        public string NIBReview { get; set; }

        public string BulkRushToPull { get; set; }
        public string RecToPutAway { get; set; }

        public string OrdersToPick { get; set; }
        public string OrdersToPack { get; set; }
        public string OrdersToShip { get; set; }
        public string OrdersOnHold { get; set; }

        public string TasksToKit { get; set; }
        public string RushesToKit { get; set; }
        public string TasksOnHold { get; set; }
    }
    public class OverviewViewTileViewModel : BaseViewModel
    {
        private string header;
        public string Header
        {
            get => header;
            set => SetProperty(ref header, value);
        }

        private string valueToDisplay;
        public string ValueToDisplay
        {
            get => valueToDisplay;
            set => SetProperty(ref valueToDisplay, value);
        }

        private string fontFamily;
        public string FontFamily
        {
            get => fontFamily;
            set => SetProperty(ref fontFamily, value);
        }

        private string fontSize;
        public string FontSize
        {
            get => fontSize;
            set => SetProperty(ref fontSize, value);
        }

        private Color textColor;
        public Color TextColor
        {
            get => textColor;
            set => SetProperty(ref textColor, value);
        }

        private Color iconColor;
        public Color IconColor
        {
            get => iconColor;
            set => SetProperty(ref iconColor, value);
        }


        /// <summary>
        /// Defaults are written to the backing fields, not the properties, so construction raises
        /// no PropertyChanged. FontSize is the string "40", both colors start white, and header,
        /// value and font family stay null.
        /// </summary>
        public OverviewViewTileViewModel()
        {
            fontSize = "40";
            textColor = Color.White;
            iconColor = Color.White;
        }
    }
}

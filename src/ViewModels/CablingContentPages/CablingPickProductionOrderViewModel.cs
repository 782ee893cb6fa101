/*
 * Holds the bindable state for choosing a production order: the order number, whether orders can
 * be picked, spinner text, and which of two entries is shown. SwitchVisibility alternates between
 * the scanner and keyboard entries.
 */
using Xamarin.Forms;

namespace DorraTra.ViewModels.CablingContentPages
{
    public class CablingPickProductionOrderViewModel : BaseViewModel
    {
        string productionOrderNumber;
        public string ProductionOrderNumber { get => productionOrderNumber; set => SetProperty(ref productionOrderNumber, value); }

        bool canPickOrders;
        public bool CanPickOrders { get => canPickOrders; set => SetProperty(ref canPickOrders, value); }
        
        /// <summary>
        /// The field initialisers give the starting state. The scanner entry starts visible and
        /// keyboardEntryVisible defaults to false, so the two flags start opposite.
        /// </summary>
        bool scannerEntryVisible = true;
        public bool ScannerEntryVisible { get => scannerEntryVisible; set => SetProperty(ref scannerEntryVisible, value); }

        bool keyboardEntryVisible;
        public bool KeyboardEntryVisible { get => keyboardEntryVisible; set => SetProperty(ref keyboardEntryVisible, value); }

        string buttonText ="\uF02A";
        public string ButtonText { get => buttonText; set => SetProperty(ref buttonText, value); }

        string spinnerText;
        public string SpinnerText { get => spinnerText; set => SetProperty(ref spinnerText, value); }

        public Command SwitchVisibility => new Command(() =>
        {
            // Inverting both flags swaps which entry is shown. The button glyph is then picked
            // from the new scanner flag.
            ScannerEntryVisible = !ScannerEntryVisible;
            KeyboardEntryVisible = !KeyboardEntryVisible;

            if (ScannerEntryVisible == true)
                ButtonText = "\uF02A";
            else
                ButtonText = "\uF11C";
        });

        public CablingPickProductionOrderViewModel()
        {
            
        }
    }
}

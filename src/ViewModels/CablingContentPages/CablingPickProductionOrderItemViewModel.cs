/*
 * Holds the bindable state for one picking form, where the user enters a bin code either through a
 * scanner entry or a keyboard entry. Setting any property raises a change notification through
 * SetProperty, so bound views update. The constructor sets the starting state and ResetForm puts
 * the same values back later. SwitchVisibility flips between the two entries, and UpdateComponent
 * asks bindings to re-read ComponentToPick.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DorraTra.ViewModels.CablingContentPages
{
    public partial class CablingPickProductionOrderItemViewModel : BaseViewModel
    {
        string entryText;
        public string EntryText { get => entryText; set => SetProperty(ref entryText, value); }

        bool scannerEntryVisible;
        public bool ScannerEntryVisible { get => scannerEntryVisible; set => SetProperty(ref scannerEntryVisible, value); }

        bool keyboardEntryVisible;
        public bool KeyboardEntryVisible { get => keyboardEntryVisible; set => SetProperty(ref keyboardEntryVisible, value); }

        string buttonText;
        public string ButtonText { get => buttonText; set => SetProperty(ref buttonText, value); }

        string entryBoxPlaceholder;
        public string EntryBoxPlaceholder { get => entryBoxPlaceholder; set => SetProperty(ref entryBoxPlaceholder, value); }

        Color binCodeTextColor, itemNoTextColor, placeholderColor;
        public Color BinCodeTextColor { get => binCodeTextColor; set => SetProperty(ref binCodeTextColor, value); }
        public Color ItemNoTextColor { get => itemNoTextColor; set => SetProperty(ref itemNoTextColor, value); }
        public Color PlaceholderColor { get => placeholderColor; set => SetProperty(ref placeholderColor, value); }

        // Constructors
        public CablingPickProductionOrderItemViewModel()
        {
            // These assignments go to the backing fields, so no change notifications fire.
            // keyboardEntryVisible keeps its default of false, so the two visibility flags start
            // out opposite.
            scannerEntryVisible = true;
            buttonText = "\uF02A";
            entryBoxPlaceholder = "SCAN BIN CODE";
            binCodeTextColor = Color.Yellow;
            itemNoTextColor = Color.White;
            placeholderColor = Color.White;
        }

        public Command SwitchVisibility => new Command(() =>
        {
            // Both flags are inverted, so they stay opposite only because they start opposite. For
            // example, scanner true and keyboard false becomes false and true, and the button then
            // gets the second glyph.
            ScannerEntryVisible = !ScannerEntryVisible;
            KeyboardEntryVisible = !KeyboardEntryVisible;

            if (ScannerEntryVisible == true)
                ButtonText = "\uF02A";
            else
                ButtonText = "\uF11C";
        });

        public Command UpdateComponent => new Command(() =>
        {
            // Raises PropertyChanged with this name so any binding to ComponentToPick reads its
            // value again.
            OnPropertyChanged("ComponentToPick");
        });

        public Command ResetForm => new Command(() =>
        {
            // These use the properties rather than the fields so that bound views refresh. The
            // values must match the constructor, and keyboard visibility is set to false
            // explicitly here.
            EntryText = "";
            ScannerEntryVisible = true;
            KeyboardEntryVisible = false;
            ButtonText = "\uF02A";
            EntryBoxPlaceholder = "SCAN BIN CODE";
            BinCodeTextColor = Color.Yellow;
            ItemNoTextColor = Color.White;
            PlaceholderColor = Color.White;
        });

        public async Task<bool> GetNextItemToPickAsync()
        {
            return false;
        }

    }
}

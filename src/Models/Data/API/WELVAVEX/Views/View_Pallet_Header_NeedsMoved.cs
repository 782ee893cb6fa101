/*
 * A row for a lot that needs moving: its kind, item, cartridge count, time and combined
 * location/bin text. Only IsSelected raises PropertyChanged, so a bound check box follows it,
 * while changes to the other properties are not announced.
 */
using System;
using System.ComponentModel;

namespace DorraTra.Models.Data.API.WELVAVEX.Views
{
    // A lot that needs moving; IsSelected shows it picked in Move Lots.
    public class View_Pallet_Header_NeedsMoved : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string DocumentNo { get; set; }
        public string LotType { get; set; }
        public string ItemNo { get; set; }
        public int Cartridges { get; set; }
        public DateTime DateTime { get; set; }
        public string LocationBin { get; set; }

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                // This fires on every set, even when the value does not change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}

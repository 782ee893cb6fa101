/*
 * Collects the dimensions and weights used to complete a pallet. Picking an entry from
 * PalletTypeForLists copies that type's default length, width and pallet weight into the editable
 * Length, Width and PalletWeight, and sets Height to zero. Weight is not touched and is entered
 * separately. LoadPalletTypeList, which ClearData also calls, must run before any type can be
 * picked, because the constructor only decides whether the type picker is shown.
 */
using System.Collections.Generic;
using DorraTra.Models.Data.API.TRO.Tables;

namespace DorraTra.ViewModels.ShippingPages.Manifests
{
    public class CompletePalletViewModel : BaseViewModel
    {
        private List<PalletTypeForList> palletTypeForLists;
        private PalletTypeForList selectedPalletTypeForList;
        private decimal length;
        private decimal width;
        private decimal height;
        private decimal weight;
        private decimal palletWeight;
        private bool showPalletTypes;

        public List<PalletTypeForList> PalletTypeForLists
        {
            get => palletTypeForLists;
            set => SetProperty(ref palletTypeForLists, value);
        }
  
        public PalletTypeForList SelectedPalletTypeForList
        {
            get => selectedPalletTypeForList;
            set
            {
                SetProperty(ref selectedPalletTypeForList, value);
                // Runs after every assignment, including picking the same entry again, so any
                // edits already made to Length, Width, Height or PalletWeight are overwritten with
                // that type's defaults.
                UpdateDimsAndWeight();
            }
        }

        public decimal Length
        {
            get => length;
            set => SetProperty(ref length, value);
        }
 
        public decimal Width
        {
            get => width;
            set => SetProperty(ref width, value);
        }
      
        public decimal Height
        {
            get => height;
            set => SetProperty(ref height, value);
        }
    
        public decimal Weight
        {
            get => weight;
            set => SetProperty(ref weight, value);
        }

        public decimal PalletWeight
        {
            get => palletWeight;
            set => SetProperty(ref palletWeight, value);
        }

        public bool ShowPalletTypes
        {
            get => showPalletTypes;
            set => SetProperty(ref showPalletTypes, value);
        }
        public CompletePalletViewModel(HeaderType headerType)
        {
            // Only HeaderType.Pallet shows the type picker; every other header type hides it.
            if (headerType == HeaderType.Pallet)
            {
                ShowPalletTypes = true;
            }
            else
            {
                ShowPalletTypes = false;

            }

        }


        /// <summary>
        /// Rebuilds the type list with new instances and sets Weight to zero. The selected type and
        /// the dimension fields keep their current values.
        /// </summary>
        public void ClearData()
        {
            LoadPalletTypeList();
            Weight = 0;
        }

        public void LoadPalletTypeList()
        {
            // Offers three types. PalletType.None has defaults in PalletTypeForList but does not
            // appear in this list.
            PalletTypeForLists = new List<PalletTypeForList>()
            {
                new PalletTypeForList(PalletType.EURO),
                new PalletTypeForList(PalletType.WoodenBlock),
                new PalletTypeForList(PalletType.AtypicalPallet)
            };
        }

        private void UpdateDimsAndWeight() 
        {
            // A null selection leaves the previous dimensions in place. For example, picking EURO
            // sets Length to 120, Width to 80, Height to 0 and PalletWeight to 25.
            if (SelectedPalletTypeForList != null)
            {
                Length = SelectedPalletTypeForList.DefaultLength;
                Width = SelectedPalletTypeForList.DefaultWidth;
                Height = 0;
                PalletWeight = SelectedPalletTypeForList.PalletWeight;
            }
              
        }

    }

    /// <summary>
    /// Pairs a PalletType with its default size and pallet weight, all fixed by the constructor
    /// from the type alone.
    /// </summary>
    public class PalletTypeForList
    {
        public PalletType PalletType { get; set; }
        public decimal DefaultLength { get; set; }
        public decimal DefaultWidth { get; set; }
        public decimal PalletWeight { get; set; }
        public PalletTypeForList(PalletType palletType)
        {
            PalletType = palletType;

            if (PalletType == PalletType.EURO)
            {
                DefaultLength = 120;
                DefaultWidth = 80;
                PalletWeight = 25;
            }
            else if (PalletType == PalletType.WoodenBlock)
            {
                DefaultLength = 120;
                DefaultWidth = 100;
                PalletWeight = 30;
            }
            else if (PalletType == PalletType.AtypicalPallet)
            {
                // AtypicalPallet and None get all-zero defaults. Any type not matched by these
                // branches also ends with zeros, because decimal properties start at 0.
                DefaultLength = 0;
                DefaultWidth = 0;
                PalletWeight = 0;
            }
            else if (PalletType == PalletType.None)
            {
                DefaultLength = 0;
                DefaultWidth = 0;
                PalletWeight = 0;
            }
        }
    }
}

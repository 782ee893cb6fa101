/*
 * A content page that takes its view model as binding context and, when shown and whenever the
 * entry mode is toggled, focuses whichever of two entries the view model marks visible: the
 * scanner entry or the keyboard entry.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using RestSharp;

using Rg.Plugins.Popup.Extensions;

using DorraTra.ViewModels.CablingContentPages;

namespace DorraTra.Views.CablingContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CablingPickProductionOrder : ContentPage
    {
        /// <summary>
        /// The handlers read this same instance that serves as the binding context, so the
        /// visibility flag they check is the one the bindings use.
        /// </summary>
        private CablingPickProductionOrderViewModel vm = new CablingPickProductionOrderViewModel();
        
        public CablingPickProductionOrder()
        {
            InitializeComponent();

            this.BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            this.BindingContext = vm;

            // Appearing is raised each time the page is shown, so focus is set again on each
            // visit.
            this.Appearing += CablingPickProductionOrder_Appearing;
        }

        private void CablingPickProductionOrder_Appearing(object sender, EventArgs e)
        {
            if (vm.ScannerEntryVisible)
            {
                scannerEntry.Focus();
                return;
            }

            keyboardEntry.Focus();
        }

        private async void Entry_Completed(object sender, EventArgs e)
        {
            
        }

        void RemoveButton_Clicked(object sender, EventArgs e)
        {
           
        }

        private async void ButtonPickOrders_Clicked(object sender, EventArgs e)
        {
        }

        private void NextPage_Disappearing(object sender, EventArgs e)
        {
            
        }

        private void SwitchVisibilityButton_Clicked(object sender, EventArgs e)
        {
            // The command runs first, so the flag read below reflects the mode just chosen.
            vm.SwitchVisibility.Execute(null);

            if (vm.ScannerEntryVisible)
            {
                scannerEntry.Focus();
                return;
            }

            // Unfocusing first makes the Focus call a real focus change even if the keyboard entry
            // was already focused.
            keyboardEntry.Unfocus();
            keyboardEntry.Focus();
        }
    }
}

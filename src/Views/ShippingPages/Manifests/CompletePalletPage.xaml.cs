/*
 * Collects dimensions, weight and pallet type for completing a pallet, a box or another header
 * type, validates them, asks for confirmation, then hands the result to subscribers of
 * CompletePalletCompleted and pops itself off the navigation stack. The view model is built from
 * the same header type and is cleared each time the page appears, so every visit starts empty.
 */
using Rg.Plugins.Popup.Extensions;


using DorraTra.Models.Data.API.TRO.Tables;
using DorraTra.ViewModels.ShippingPages.Manifests;

using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletePalletPage : ContentPage
    {
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        private readonly CompletePalletViewModel vm;
        /// <summary>
        /// Drives the titles, the confirmation wording and whether a pallet type is required.
        /// </summary>
        private readonly HeaderType HeaderType;

        public CompletePalletPage(HeaderType headerType)
        {
            InitializeComponent();


            HeaderType = headerType;

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            vm = new CompletePalletViewModel(headerType);
            BindingContext = vm;

            // Appearing fires on every showing of the page, so the view model is cleared on each
            // visit and not only at construction.
            Appearing += CompletePalletPage_Appearing;

            if (HeaderType == HeaderType.Pallet)
            {
                ContinueButton.Title = lrm.GetValue("CompletePallet");
                Title = lrm.GetValue("CompletePallet");
            }
            else if (HeaderType == HeaderType.Box)
            {
                ContinueButton.Title = lrm.GetValue("CompleteBox");
                Title = lrm.GetValue("CompleteBox");
            }
            else
            {
                ContinueButton.Title = lrm.GetValue("Complete");
                Title = lrm.GetValue("Complete");
            }

            // The glyph in Value is a code point drawn by this Font Awesome font, so the family
            // must stay in step with it.
            ContinueButton.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            ContinueButton.FontSize = "18";
            ContinueButton.Value = "\uF46C";
            // The tap is wired through a gesture recognizer whose async command awaits
            // ContinueAsync, passing the button so it can be vibrated.
            ContinueButton.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () => await ContinueAsync(ContinueButton)) });
        }

        private void CompletePalletPage_Appearing(object sender, System.EventArgs e)
        {
            ClearData();
        }

        private void ClearData()
        {
            vm.ClearData();
        }

        /// <summary>
        /// Subscribers receive the result only after every check passes and the user confirms.
        /// </summary>
        public delegate void CompletePalletCompletedEventHandler(CompletePalletResult r);

        public event CompletePalletCompletedEventHandler CompletePalletCompleted;

        private async System.Threading.Tasks.Task ContinueAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            // Net weight is derived from the view model, e.g. Weight 250 and PalletWeight 25 give
            // 225.
            var r = new CompletePalletResult
            {
                LengthInCm = vm.Length,
                WidthInCm = vm.Width,
                HeightInCm = vm.Height,
                GrossWeightInKg = vm.Weight,
                NetWeightInKg = vm.Weight - vm.PalletWeight
            };

            // A missing selection becomes NotSelected, which blocks completion only for pallet
            // headers.
            if (vm.SelectedPalletTypeForList != null)
            { r.PalletType = vm.SelectedPalletTypeForList.PalletType; }
            else
            { r.PalletType = PalletType.NotSelected; }

            if (HeaderType == HeaderType.Pallet && r.PalletType == PalletType.NotSelected)
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("YouMustSelectAPalletType"), lrm.GetValue("Ok"));
                return;
            }

            // The checks run in order and each one stops at its failure, so only the first missing
            // value is reported.
            if (r.LengthInCm == 0)
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("LengthRequired"), lrm.GetValue("Ok"));
                return;
            }

            if (r.WidthInCm == 0)
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("WidthRequired"), lrm.GetValue("Ok"));
                return;
            }

            if (r.HeightInCm == 0)
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("HeightRequired"), lrm.GetValue("Ok"));
                return;
            }

            if (r.GrossWeightInKg == 0)
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("GrossWeightRequired"), lrm.GetValue("Ok"));
                return;
            }

            // Net weight goes negative when the pallet weight exceeds the gross, e.g. gross 20 and
            // pallet 25 give -5.
            if (r.NetWeightInKg < 0)
            {
                await DisplayAlert(lrm.GetValue("Info"), lrm.GetValue("InvalidWeight"), lrm.GetValue("Ok"));
                return;
            }

            // Pallet and box headers get their own confirmation text, and any other type gets a
            // generic question.
            bool result = false;
            if (HeaderType == HeaderType.Pallet)
            { result = await DisplayAlert(lrm.GetValue("CompleteQuestion"), lrm.GetValue("CompletePalletConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No")); }
            else if (HeaderType == HeaderType.Box)
            { result = await DisplayAlert(lrm.GetValue("CompleteQuestion"), lrm.GetValue("CompleteBoxConfirm"), lrm.GetValue("Yes"), lrm.GetValue("No")); }
            else
            { result = await DisplayAlert(lrm.GetValue("Confirm"), lrm.GetValue("CompleteQuestion"), lrm.GetValue("Yes"), lrm.GetValue("No")); }

            if (result == false)
            { return; }

            // The event is raised before popping, and the null-conditional call lets the page
            // complete with no subscriber.
            CompletePalletCompleted?.Invoke(r);

            await Navigation.PopAsync();
        }
    }
}

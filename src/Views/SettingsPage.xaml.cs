/*
 * Builds a settings screen with two tappable tiles. One tile lets the user switch the app culture
 * between EN and RO, sends that choice for the logged-in user, and then rebuilds the main page.
 * The other tile opens the NFC badge page. Both tap handlers vibrate the tapped tile before doing
 * anything else. The grid's height is recomputed on every size change so that its rows follow the
 * Language tile's width.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using DorraTra.Models.Data.API.Language;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        /// <summary>
        /// Read once when the page is created, so the loginResponse application property must
        /// already hold an authentication response.
        /// </summary>
        private readonly Models.Authenticate.Response loginResponse = (Models.Authenticate.Response)Application.Current.Properties[@"loginResponse"];

        public SettingsPage()
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            Language.Title = lrm.GetValue("Language");
            Language.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            Language.FontSize = "60";
            Language.Value = "\uF0AC";
            Language.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = new Command(async () => await ChangeLanguageAsync(Language))
                }
            );

            NfcTag.Title = lrm.GetValue("NfcLogin");
            NfcTag.FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";
            NfcTag.FontSize = "60";
            NfcTag.Value = "\uF2C1";
            NfcTag.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = new Command(async () => await NfcTagAsync(NfcTag))
                }
            );
        }

        async Task ChangeLanguageAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            string action = await DisplayActionSheet(
                lrm.GetValue("ChooseLanguageBilingual"),
                lrm.GetValue("CancelBilingual"),
                null,
                lrm.GetValue("English"),
                lrm.GetValue("Romanian")
            );

            // Proceeds only for an exact "EN" or "RO" result, so cancelling does nothing. The
            // upper-cased comparison skips reselecting the active culture: a current culture of
            // "en" and a choice of "EN" both become "EN".
            if ((action == "EN" || action == "RO") && action.ToUpper() != LocalizationResourceManager.Current.CurrentCulture.ToString().ToUpper())
            {
                CultureInfo cultureInfo = new CultureInfo(action);
                lrm.CurrentCulture = cultureInfo;

                await new SetLanguage.Request(
                    loginResponse.Username,
                    action
                ).GetResponseAsync(0);

                // Pages built from here on read their texts when constructed, as this one does, so
                // they pick up the new culture.
                Application.Current.MainPage = new MainPage()
                {
                    BackgroundColor = Color.Black
                };
            }
        }

        async Task NfcTagAsync(ContentView contentView)
        {
            await Helper.VibrateButtonClick(contentView);

            NfcBadgePage nfcBadgePage = new NfcBadgePage();

            await Navigation.PushAsync(nfcBadgePage);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            int columns = mainGrid.ColumnDefinitions.Count;
            int rows = mainGrid.RowDefinitions.Count;

            if (columns > 0 && rows > 0)
            {
                // Makes each row as tall as the Language tile is wide, with spacing only between
                // rows: a width of 100, spacing of 10 and three rows give 110*3-10 = 320.
                mainGrid.HeightRequest = ((Language.Width + mainGrid.RowSpacing) * rows) - mainGrid.RowSpacing;
            }
        }
    }
}

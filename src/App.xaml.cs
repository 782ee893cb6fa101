/*
 * Starts the app in English, stores the live main and Navision API connections in the application
 * properties, and shows a single login page kept for the app's whole lifetime. Logout,
 * RestartTimer and NfcStartListening all act on that same page instance.
 */
using System.Globalization;
using DorraTra.Interfaces;
using DorraTra.Models.Data.API;
using DorraTra.Resources;
using DorraTra.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace DorraTra
{
    public partial class App : Application
    {
        private readonly LoginPage loginPage;

        /// <summary>
        /// Resolved through DependencyService on every read; ExtendedEntry.ToggleKeyboard reads
        /// IsKeyboardVisible from it.
        /// </summary>
        public ISoftwareKeyboardService Softwarekeyboardservice => DependencyService.Get<ISoftwareKeyboardService>();

        public App()
        {
            InitializeComponent();

            LocalizationResourceManager.Current.Init(AppResources.ResourceManager);
            LocalizationResourceManager.Current.CurrentCulture = new CultureInfo("EN");

            // ApiRequest looks up its base address under these two keys, and falls back to the
            // live main API when a key is missing or holds another type.
            Properties["apiConnection"] = ApiConnection.Live();
            Properties["navApiConnection"] = NavApiConnection.Live();

            loginPage = new LoginPage();
            MainPage = loginPage;
        }

        public void Logout()
        {
            MainPage = loginPage;
            // The page is reused, not rebuilt, so what the last user typed has to be cleared here.
            loginPage.ResetFields();
        }

        public void RestartTimer()
        {
            loginPage.UserInteraction();
        }

        public void NfcStartListening()
        {
            loginPage.NfcStartListening(false);
        }
    }
}

/*
 * Links an NFC badge to the signed-in user. While the page is showing, it subscribes to CrossNFC's
 * message event and asks the app to start listening; when the page leaves, it unsubscribes. A
 * tag's serial number is sent with the stored user name. An OK status shows success and pops the
 * page, and any other status or exception shows an error.
 */
using System;
using System.Net;
using Plugin.NFC;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SetNfcRequest = DorraTra.Models.Data.API.Nfc.SetNfc.Request;

namespace DorraTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NfcBadgePage : ContentPage
    {
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        /// <summary>
        /// Read once, when the page is built. The login response must already be stored in
        /// Application.Current.Properties under loginResponse, or the lookup throws.
        /// </summary>
        private readonly Models.Authenticate.Response loginResponse = (Models.Authenticate.Response)Application.Current.Properties["loginResponse"];
        /// <summary>
        /// Keeps the handler from being added twice if the page appears again without having
        /// disappeared.
        /// </summary>
        private bool isListening = false;

        public NfcBadgePage()
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";

            Appearing += NfcBadgePage_Appearing;
            Disappearing += NfcBadgePage_Disappearing;
        }

        private void NfcBadgePage_Appearing(object sender, EventArgs e)
        {
            try
            {
                if (CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled && !isListening)
                {
                    CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
                    (Application.Current as App).NfcStartListening();
                    isListening = true;
                }
            }
            catch (Exception) { }
        }

        private void NfcBadgePage_Disappearing(object sender, EventArgs e)
        {
            try
            {
                if (isListening)
                {
                    // This only removes the handler; nothing here tells the app to stop listening.
                    CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
                    isListening = false;
                }
            }
            catch (Exception) { }
        }

        private async void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            var serialNumber = tagInfo.SerialNumber;
            // The visible animation also works as a busy flag: a second tag read while a request
            // is running is ignored.
            if (string.IsNullOrEmpty(serialNumber) || animationView.IsVisible)
            {
                return;
            }

            animationView.IsVisible = true;
            try
            {
                var request = new SetNfcRequest(loginResponse.Username, serialNumber);
                await request.GetResponseAsync(0);
                animationView.IsVisible = false;

                if (request.StatusCode == HttpStatusCode.OK)
                {
                    await DisplayAlert(lrm.GetValue("Success"), lrm.GetValue("NfcBadgeLinked"), lrm.GetValue("Ok"));
                    await Navigation.PopAsync();
                    return;
                }
            }
            catch (Exception) { }

            // Reached both on a non-OK status and on any exception, so both show the same error.
            animationView.IsVisible = false;
            await DisplayAlert(lrm.GetValue("Error"), lrm.GetValue("ErrorLinkingNfcBadge"), lrm.GetValue("Ok"));
        }
    }
}

/*
 * A popup that asks the already signed-in user to prove their identity again, by typing a
 * password, scanning a QR code with the camera, or presenting an NFC tag. Each route ends in
 * LoginAsync or LoginNfcAsync. These post credentials, check the reply's status, login flag and
 * security groups, and accept only the same username that was stored in App.Current.Properties
 * when the popup was built. On success the fresh response replaces the stored one and the popup
 * pops itself. Logging out clears the stored user instead, and every dismissal restarts the app
 * timer.
 */
using Plugin.NFC;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using DorraTra.Converters;
using DorraTra.Interfaces;
using DorraTra.Models.Authenticate;
using DorraTra.Models.Data.API;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Version.Plugin;

namespace DorraTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPopupPage
    {
        /// <summary>
        /// Resolves every alert title, message and label text by key, so the same keys serve both
        /// login paths.
        /// </summary>
        readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        readonly ApiConnection apiConnection = App.Current.Properties["apiConnection"] as ApiConnection;
        /// <summary>
        /// Captured once when the page is built, so later successful logins that replace the App
        /// property do not change which username this popup will accept.
        /// </summary>
        readonly Response loginResponse = (Response)App.Current.Properties["loginResponse"];   // must be non-null from login popup

        /// <summary>
        /// Guards the NFC subscription so that repeated Appearing events do not attach
        /// Current_OnMessageReceived more than once.
        /// </summary>
        bool isListening = false;

        /// <summary>
        /// Reads App properties through the field initialisers, so "loginResponse" must already be
        /// set before this popup is created, or the username label throws.
        /// </summary>
        public MyPopupPage()
        {
            InitializeComponent();

            //Settings for when the page is opened or closed by tapping outside of it
            CloseWhenBackgroundIsClicked = false;

            // hide the animation view until needed
            animationView.IsVisible = false;

            // Shows the installed app version reported by the Version plugin.
            lblVersion.Text = CrossVersion.Current.Version;

            apiConnection = App.Current.Properties["apiConnection"] as ApiConnection;

            //event handlers for when page appears/disappears
            this.Appearing += MyPopupPage_Appearing;
            this.Disappearing += MyPopupPage_Disappearing;

            // Example: with the key resolving to "Logged in as" and the user "jsmith", the label
            // reads "Logged in as jsmith".
            lblCurrentlyLoggedInAs.Text = lrm.GetValue("CurrentlyLoggedInAs")+" "+loginResponse.Username;

            //move above the keyboard by key offset
            HasKeyboardOffset = false;

        }

        /// <summary>
        /// Detaches the NFC handler only if Appearing attached it, and resets the flag so the next
        /// appearance can subscribe again; any exception is ignored.
        /// </summary>
        void MyPopupPage_Disappearing(object sender, EventArgs e)
        {
            try
            {
                // clear scanning event, disable listening
                if (this.isListening)
                {
                    CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
                    this.isListening = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on every appearance, so the camera permission is re-checked and NFC listening is
        /// re-armed each time the popup is shown.
        /// </summary>
        async void MyPopupPage_Appearing(object sender, EventArgs e)
        {
            //Check Permissions

            bool cameraEnabled = false;
            // For these two manufacturers no permission is asked and the camera flag stays false.
            if (!DeviceInfo.Manufacturer.ToUpper().Contains("HONEYWELL") && !DeviceInfo.Manufacturer.ToUpper().Contains("CHAINWAY"))
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if(status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Camera>();
                }
                cameraEnabled = status == PermissionStatus.Granted;
            }
            // The flag is written before SetIsEnabled is called; the same call restores the camera
            // button after each failed login.
            App.Current.Properties["cameraButtonEnabled"] = cameraEnabled;
            btnCamera.SetIsEnabled();

            // check if NFC is available
            try
            {
                // Listening starts only when the device has NFC, it is switched on, and this page
                // is not already subscribed.
                if (CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled && isListening == false)
                {
                    // prompt nfc scan ready. if the listening is called at login screen, it will start for scanning
                    CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;

                    // nfc tag scan
                    (App.Current as App).NfcStartListening();
                    this.isListening = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised by Plugin when receiving new NFC tag information
        /// </summary>
        /// <param name="tagInfo"></param>
        private async void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            var serialNumber = tagInfo.SerialNumber;
            // A tag with no serial number is ignored, and no request is made.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }

            // LoginNfcAsync returns only true or false, so the popup closes only when the tag's
            // user passed every check.
            var loginSuccessful = await LoginNfcAsync(serialNumber);
            //dialog box dismiss
            if (loginSuccessful == true)
            {
                await Navigation.PopPopupAsync(true);
            }
            
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Runs for every dismissal, whether after a successful login or a logout.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (App.Current as App).RestartTimer();
        }



        #region Animations
        /// <summary>
        /// Each animation override only forwards to the base popup, so the appearance and
        /// disappearance animations are the base popup's own.
        /// </summary>
        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        protected override Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }
        #endregion Animations

        // ********** Event Handlers  ************
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so the popup cannot be
            // dismissed that way.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the area outside it is tapped, matching
            // CloseWhenBackgroundIsClicked set in the constructor.
            return false;
        }

        /// <summary>
        /// Pressing the keyboard's return key in the password box runs the same password login as
        /// the Login button.
        /// </summary>
        async void txtPassword_Completed(object sender, EventArgs e)
        {
            var loginSuccessful = await LoginAsync();
            //dialog box dismiss
            if (loginSuccessful == true)
            {
                await Navigation.PopPopupAsync(true);
            }
        }

        private async void btnCamera_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Helper.VibrateButtonClick(sender);
                IQrScanningService qrScanningService = DependencyService.Get<IQrScanningService>();
                // An empty scan result cancels without a request. A null result would reach
                // LoginAsync as null and take the typed-password path instead.
                string credentials = await qrScanningService.ScanAsync();
                if (credentials == string.Empty)
                {
                    return;
                }
                var loginSuccessful = await LoginAsync(credentials);
                //dialog box dismiss
                if (loginSuccessful == true)
                {
                    await Navigation.PopPopupAsync(true);
                }
            }
            catch (Exception)
            {
                // Any failure while scanning or logging in from a scan only clears the password
                // box.
                txtPassword.Text = string.Empty;
            }
        }

        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            await Helper.VibrateButtonClick(sender);
            // Logs in with the stored username and the typed password, with no scanned text.
            var loginSuccessful = await LoginAsync();
            //dialog box dismiss
            if (loginSuccessful == true)
            {
                await Navigation.PopPopupAsync(true);
            }
        }

        /// <summary>
        /// Clears the stored user first, then pops the popup, which triggers OnDisappearing and its
        /// timer restart, and only then calls the app's logout.
        /// </summary>
        private async void btnLogout_Clicked(object sender, EventArgs e)
        {
            // clear the user
            App.Current.Properties["loginResponse"] = null;

            //dialog box dismiss
            await Navigation.PopPopupAsync(true);

            // return to login page
            (App.Current as App).Logout();
        }

        // ******** Private Methods *********         
        private async Task<bool?> LoginAsync(string scannedCredentials = null)
        {
            // Builds the stored username and the typed password, or a scanned "user;password"
            // string, into a Request. Every failure hides the animation, shows an alert and
            // re-enables the inputs before returning false.
            SlashToLineBreakConverter converter = new SlashToLineBreakConverter();
            try
            {
                // Blocks all input for the whole request so a second login cannot start while one
                // is running.
                animationView.IsVisible = true;
                btnLogin.IsEnabled = false;
                txtPassword.IsEnabled = false;
                btnCamera.IsEnabled = false;
                string username;
                string password;
                if(scannedCredentials != null)
                {
                    char[] arr = scannedCredentials.ToCharArray();
                    // Keeps only letters, digits, whitespace, ';' and '-'. For example, scanned
                    // "jsmith;pa$s-1\n" becomes "jsmith;pas-1\n", and Trim then gives
                    // "jsmith;pas-1".
                    arr = Array.FindAll(arr, (c => (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == ';' || c == '-')));
                    scannedCredentials = new String(arr);
                    username = scannedCredentials.Trim();
                    password = string.Empty;
                }
                else
                {
                    // Typed-password logins always use the username of the user already logged in,
                    // so only the password comes from the form.
                    username = loginResponse.Username ?? "";
                    password = txtPassword.Text ?? "";
                }

                // wait while animation is visible
                txtPassword.Text = string.Empty;
                // The short await yields to the UI loop so the cleared box, disabled controls and
                // animation can render before the request is sent.
                await Task.Delay(100);

                // Splitting "jsmith;pas-1" gives username "jsmith" and password "pas-1"; any
                // further ';' segments are ignored. A scan without ';' is sent with an empty
                // password.
                if(username.Contains(";"))
                {
                    string[] credentials = username.Split(';');
                    username = credentials[0];
                    password = credentials[1];
                }



                Request request = new Request(username, password);
                ResponseContainer responseContainer = await request.GetResponseAsync();

                // Server errors and bad requests are handled before the response body is read;
                // only the bad-request branch also clears the password box.
                if (request.StatusCode == HttpStatusCode.InternalServerError)
                {
                    animationView.IsVisible = false;
                    await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), converter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                    btnLogin.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();
                    return false;
                }
                else if (request.StatusCode == HttpStatusCode.BadRequest)
                {
                    animationView.IsVisible = false;
                    await DisplayAlert(lrm.GetValue("BadRequestBilingual"), converter.Convert(lrm.GetValue("UsernameAndPasswordAreBothRequiredBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                    txtPassword.Text = "";
                    btnLogin.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();
                    return false;
                }

                // Read before the OK check. If reading it throws, the catch shows the same
                // server-error alert as other failures.
                Response response = responseContainer.Data[0];     // there should only ever be one

                // Success needs status OK, a non-null response with LoggedIn set, and at least one
                // security group whose name matches "scanner_login_allow" or "scanner_admin_allow"
                // in lower case.
                if (request.StatusCode == HttpStatusCode.OK)
                {
                    if (response != null && response.LoggedIn)
                    {
                        // if user is authorized then continue to main page; if not, show message
                        if (response.SecurityGroups.Where(s => s.Name.ToLower() == "scanner_login_allow" || s.Name.ToLower() == "scanner_admin_allow").Count() > 0)
                        {
                            // An authorised but different user is refused with a wrong-user alert,
                            // so the session cannot switch users from this popup.
                            if(loginResponse.Username != response.Username)
                            {
                                animationView.IsVisible = false;
                                await DisplayAlert(lrm.GetValue("WrongUser"), converter.Convert(lrm.GetValue("CannotContinueWrongUser"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                                btnLogin.IsEnabled = true;
                                txtPassword.IsEnabled = true;
                                btnCamera.SetIsEnabled();
                                return false;
                            }
                            // Replaces the stored login with the fresh response; the inputs stay
                            // disabled because the caller pops the popup on true.
                            App.Current.Properties["loginResponse"] = response;
                            animationView.IsVisible = false;

                            return true;
                        }
                    }
                    // Reached when the status is OK but the user is not logged in or has neither
                    // required group.
                    animationView.IsVisible = false;
                    await DisplayAlert(lrm.GetValue("LoginFailureBilingual"), converter.Convert(lrm.GetValue("InvalidUsernameBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                    btnLogin.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();
                    return false;
                }
                // Any status other than OK, 500 or 400 ends here with the server-error alert.
                animationView.IsVisible = false;
                await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), converter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                btnLogin.IsEnabled = true;
                txtPassword.IsEnabled = true;
                btnCamera.SetIsEnabled();
                return false;
            }
            catch (Exception)
            {
                // Network, parsing and indexing exceptions all end with the server-error alert and
                // re-enabled inputs.
                animationView.IsVisible = false;
                await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), converter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                btnLogin.IsEnabled = true;
                txtPassword.IsEnabled = true;
                btnCamera.SetIsEnabled();
                return false;
            }
        }

        /// <summary>
        /// Follows the same steps and alerts as LoginAsync, but sends only the tag's serial number
        /// in an NfcRequest, so no username or password is read from the form.
        /// </summary>
        private async Task<bool?> LoginNfcAsync(string serialNumber)
        {
            SlashToLineBreakConverter converter = new SlashToLineBreakConverter();
            try
            {
                animationView.IsVisible = true;
                btnLogin.IsEnabled = false;
                txtPassword.IsEnabled = false;
                btnCamera.IsEnabled = false;

                // wait while animation is visible
                txtPassword.Text = string.Empty;
                await Task.Delay(100);

                // The serial number is the only credential sent; no username is passed to this
                // request.
                NfcRequest request = new NfcRequest(serialNumber);
                ResponseContainer responseContainer = await request.GetResponseAsync();

                if (request.StatusCode == HttpStatusCode.InternalServerError)
                {
                    animationView.IsVisible = false;
                    await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), converter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                    btnLogin.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();
                    return false;
                }
                else if (request.StatusCode == HttpStatusCode.BadRequest)
                {
                    animationView.IsVisible = false;
                    // A rejected NFC request shows the same username-and-password alert key that
                    // the password login uses.
                    await DisplayAlert(lrm.GetValue("BadRequestBilingual"), converter.Convert(lrm.GetValue("UsernameAndPasswordAreBothRequiredBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                    txtPassword.Text = "";
                    btnLogin.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();
                    return false;
                }

                // As in LoginAsync, this is read before the OK check, and anything it throws is
                // handled by the catch below.
                Response response = responseContainer.Data[0];     // there should only ever be one

                if (request.StatusCode == HttpStatusCode.OK)
                {
                    if (response != null && response.LoggedIn)
                    {
                        // if user is authorized then continue to main page; if not, show message
                        if (response.SecurityGroups.Where(s => s.Name.ToLower() == "scanner_login_allow" || s.Name.ToLower() == "scanner_admin_allow").Count() > 0)
                        {
                            // The tag must belong to the same user who is already logged in, or
                            // the popup stays open with a wrong-user alert.
                            if (loginResponse.Username != response.Username)
                            {
                                animationView.IsVisible = false;
                                await DisplayAlert(lrm.GetValue("WrongUser"), converter.Convert(lrm.GetValue("CannotContinueWrongUser"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                                btnLogin.IsEnabled = true;
                                txtPassword.IsEnabled = true;
                                btnCamera.SetIsEnabled();
                                return false;
                            }
                            App.Current.Properties["loginResponse"] = response;
                            animationView.IsVisible = false;

                            return true;
                        }
                    }
                    animationView.IsVisible = false;
                    await DisplayAlert(lrm.GetValue("LoginFailureBilingual"), converter.Convert(lrm.GetValue("InvalidUsernameBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                    btnLogin.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();
                    return false;
                }
                animationView.IsVisible = false;
                await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), converter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                btnLogin.IsEnabled = true;
                txtPassword.IsEnabled = true;
                btnCamera.SetIsEnabled();
                return false;
            }
            catch (Exception)
            {
                animationView.IsVisible = false;
                await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), converter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                btnLogin.IsEnabled = true;
                txtPassword.IsEnabled = true;
                btnCamera.SetIsEnabled();
                return false;
            }
        }
    }
}

/*
 * Runs the login screen. A user can sign in with a typed username and password, with a combined
 * "user;password" value from the camera scanner or the username field, or with an NFC tag's serial
 * number. On success it replaces the app's main page. Every path goes through LoginAsync or
 * LoginNfcAsync. Each one locks the inputs, checks a server build code (and moves to UpdatePage if
 * the installed build is older), sends the login request, and maps the status code to an alert or
 * success. Success stores the response in Application.Current.Properties["loginResponse"] and
 * applies the user's language. The NFC handler is attached on Appearing and detached on
 * Disappearing, tracked by isListening. A ten-minute timer shows a popup once another page is the
 * main page.
 */
using Plugin.NFC;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DorraTra.Converters;
using DorraTra.Interfaces;
using DorraTra.Models.Authenticate;
using DorraTra.Models.Data.API;
using Version.Plugin;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SetLanguageRequest = DorraTra.Models.Data.API.Language.SetLanguage.Request;
using DorraTraVersionCodeRequest = DorraTra.Models.Data.API.TRO.Endpoints.DorraTraVersionCode.GetVersionCode.Request;

namespace DorraTra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Shared LocalizationResourceManager instance, so the culture set after login is the one
        /// other users of LocalizationResourceManager.Current see.
        /// </summary>
        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;
        /// <summary>
        /// Kept equal to Application.Current.Properties["navApiConnection"]; ImageButton_Clicked
        /// reassigns both together when switching between Live and Test.
        /// </summary>
        private NavApiConnection navApiConnection;
        /// <summary>
        /// True only while Current_OnMessageReceived is attached to CrossNFC. It guards Appearing
        /// from attaching the handler twice, which would run a login twice for one tag.
        /// </summary>
        private bool isListening = false;
        /// <summary>
        /// 600000 ms is ten minutes. AutoReset is left at its default of true, so after a start
        /// Elapsed fires every ten minutes until Stop is called.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(600000); // 10 minutes

        public LoginPage()
        {
            InitializeComponent();

            animationView.IsVisible = false;
            lblVersion.Text = CrossVersion.Current.Version;
            // The "as" cast gives null if the stored value is of another type. A missing key makes
            // the dictionary indexer throw.
            navApiConnection = Application.Current.Properties["navApiConnection"] as NavApiConnection;

            // Subscribed once per page instance in the constructor; the handlers themselves use
            // isListening to avoid repeated NFC subscriptions.
            Appearing += LoginPage_Appearing;
            Disappearing += LoginPage_Disappearing;
            timer.Elapsed += Timer_Elapsed;

            // Timer_Elapsed compares Application.Current.MainPage.Title against this value to tell
            // whether the login page is the current main page.
            this.Title = "LoginPage";
        }

        /// <summary>
        /// Starts NFC listening on the main thread only when NFC is available and enabled and the
        /// caller reports that listening is not already active.
        /// </summary>
        internal void NfcStartListening(bool nfcListening)
        {
            if (CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled && !nfcListening)
            {
                Device.BeginInvokeOnMainThread(() => {
                    CrossNFC.Current.StartListening();
                });
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so the page checks and the popup
        /// push are posted to the main thread.
        /// </summary>
        private async void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A null title also counts as "not the login page". After a successful login the
                // main page is a MainPage, so ticks from then on reach the popup check.
                if (Application.Current.MainPage.Title == null || Application.Current.MainPage.Title != this.Title)
                {
                    // Skips the push if a popup titled "MyPopupPage" is already on the stack, so
                    // ticks every ten minutes do not pile up duplicate popups.
                    if (!PopupNavigation.Instance.PopupStack.Any(p => p.Title == "MyPopupPage"))
                    {
                        await Navigation.PushPopupAsync(new MyPopupPage());
                    }                    
                }
            });
        }

        /// <summary>
        /// Stop then Start restarts the countdown from the full ten minutes, so the popup fires
        /// only after ten minutes without a call here.
        /// </summary>
        public async void UserInteraction()
        {
            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// Detaches the NFC handler so that tag reads while another page is shown do not trigger a
        /// login from this page. Any exception is swallowed.
        /// </summary>
        private void LoginPage_Disappearing(object sender, EventArgs e)
        {
            try
            {
                if (isListening)
                {
                    CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
                    isListening = false;
                }
            }
            catch (Exception) { }
        }

        private async void LoginPage_Appearing(object sender, EventArgs e)
        {
            // ToUpper before Contains makes this a case-insensitive substring match on the
            // manufacturer. Devices from the two listed manufacturers always get the camera flag
            // set to false.
            if (!DeviceInfo.Manufacturer.ToUpper().Contains("HONEYWELL") && !DeviceInfo.Manufacturer.ToUpper().Contains("CHAINWAY"))
            {
                // Checks first and only requests when not granted, so an already granted
                // permission does not prompt again on every appearance.
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Camera>();
                }
                // Shared flag in Application.Current.Properties. It is written before
                // btnCamera.SetIsEnabled() is called on the next lines.
                Application.Current.Properties["cameraButtonEnabled"] = (status == PermissionStatus.Granted);                
            }
            else
            {
                Application.Current.Properties["cameraButtonEnabled"] = false;
            }
            btnCamera.SetIsEnabled();

            try
            {
                if (CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled && !isListening)
                {
                    // The handler is attached before listening starts, and isListening is set only
                    // after App.NfcStartListening returns following the one-second wait.
                    CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
                    await Task.Delay(1000);
                    (Application.Current as App).NfcStartListening();
                    isListening = true;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Tags with a null or empty serial number are ignored. Only a true result switches pages,
        /// because null means LoginNfcAsync already showed UpdatePage.
        /// </summary>
        private async void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            var serialNumber = tagInfo.SerialNumber;
            if (!string.IsNullOrEmpty(serialNumber))
            {
                var loginSuccessful = await LoginNfcAsync(serialNumber);
                if (loginSuccessful == true)
                {
                    // Replacing MainPage leaves the login page. The idle timer starts from here
                    // and in the other successful login paths.
                    Application.Current.MainPage = new MainPage { BackgroundColor = Color.Black };
                    timer.Start();
                }
            }
        }

        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            await Helper.VibrateButtonClick(sender);

            // Uses the text fields, since no scanned value is passed.
            var loginSuccessful = await LoginAsync();
            if (loginSuccessful == true)
            {
                Application.Current.MainPage = new MainPage { BackgroundColor = Color.Black };
                timer.Start();
            }
        }

        private async void btnCamera_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Helper.VibrateButtonClick(sender);

                // A scanned value must be non-empty to attempt a login. A null result is not equal
                // to string.Empty, so it reaches LoginAsync(null), which then reads the text
                // fields.
                var scannedValues = await DependencyService.Get<IQrScanningService>().ScanAsync();
                if (scannedValues != string.Empty)
                {
                    var loginSuccessful = await LoginAsync(scannedValues);
                    if (loginSuccessful == true)
                    {
                        Application.Current.MainPage = new MainPage { BackgroundColor = Color.Black };
                        timer.Start();
                    }
                }
            }
            catch (Exception)
            {
                txtUsername.Text = string.Empty;
                txtPassword.Text = string.Empty;
                txtUsername.Focus();
            }
        }

        private async void TxtUsername_Completed(object sender, EventArgs e)
        {
            // A ';' in the username field is treated as a combined "user;password" value and
            // logged in directly. Anything else just moves focus to the password entry.
            if (txtUsername.Text != null && txtUsername.Text.Contains(";"))
            {
                var loginSuccessful = await LoginAsync(txtUsername.Text);
                if (loginSuccessful == true)
                {
                    Application.Current.MainPage = new MainPage { BackgroundColor = Color.Black };
                    timer.Start();
                }
            }
            else
            {
                txtPassword.Focus();
            }
        }

        private async void TxtPassword_Completed(object sender, EventArgs e)
        {
            var loginSuccessful = await LoginAsync();
            if (loginSuccessful == true)
            {
                Application.Current.MainPage = new MainPage { BackgroundColor = Color.Black };
                timer.Start();
            }
        }        

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            // Canceling or dismissing the sheet returns a value that matches neither "Live" nor
            // "Test", so connections and bar colors stay as they were.
            var connectionName = await DisplayActionSheet(lrm.GetValue("ChooseDatabaseConnectionBilingual"), lrm.GetValue("CancelBilingual"), null, new string[] { "Live", "Test" });
            if (connectionName == "Live")
            {
                // Updates both shared connection properties and the local field so the Application
                // properties and this page agree.
                Application.Current.Properties["apiConnection"] = ApiConnection.Live();
                Application.Current.Properties["navApiConnection"] = NavApiConnection.Live();
                navApiConnection = NavApiConnection.Live();
                DependencyService.Get<IStatusBarColor>().ChangeStatusColor("#8b0000");
                DependencyService.Get<INavigationBarColor>().ChangeNavigationColor(Color.Black.ToHex());
            }

            if (connectionName == "Test")
            {
                Application.Current.Properties["apiConnection"] = ApiConnection.Test();
                Application.Current.Properties["navApiConnection"] = NavApiConnection.Test();
                navApiConnection = NavApiConnection.Test();
                DependencyService.Get<IStatusBarColor>().ChangeStatusColor(Color.Blue.ToHex());
                DependencyService.Get<INavigationBarColor>().ChangeNavigationColor(Color.Blue.ToHex());
            }
        }

        /// <summary>
        /// Restores the idle state that the login methods set on their failure paths. btnCamera
        /// goes through SetIsEnabled, not a plain true.
        /// </summary>
        public void ResetFields()
        {
            txtUsername.Text = "";
            txtPassword.Text = "";
            animationView.IsVisible = false;
            btnLogin.IsEnabled = true;
            txtUsername.IsEnabled = true;
            txtPassword.IsEnabled = true;
            btnCamera.SetIsEnabled();
        }

        /// <summary>
        /// Returns true on success, false after a failure alert with controls re-enabled, and null
        /// when UpdatePage has replaced the main page. A null argument means the values come from
        /// the text fields.
        /// </summary>
        private async Task<bool?> LoginAsync(string scannedCredentials = null)
        {
            // Converts localized alert text for display in every error alert below.
            var slashToLineBreakConverter = new SlashToLineBreakConverter();

            try
            {
                // Locks every input and shows the animation for the whole request. Each exit path
                // below undoes this.
                animationView.IsVisible = true;
                btnLogin.IsEnabled = false;
                txtUsername.IsEnabled = false;
                txtPassword.IsEnabled = false;
                btnCamera.IsEnabled = false;

                string username;
                string password;

                if (scannedCredentials != null)
                {
                    char[] arr = scannedCredentials.ToCharArray();
                    // Keeps only letters, digits, whitespace, ';' and '-', then Trim drops outer
                    // whitespace. Example: " user1;ab-9!\n" becomes " user1;ab-9\n", then
                    // "user1;ab-9".
                    arr = Array.FindAll<char>(arr, (c => (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == ';' || c == '-')));
                    scannedCredentials = new string(arr);

                    username = scannedCredentials.Trim();
                    password = string.Empty;
                }
                else
                {
                    username = txtUsername.Text ?? "";
                    password = txtPassword.Text ?? "";
                }               
              
                // Both fields are cleared before any network call, so failure branches re-enable
                // the inputs but never restore the typed values.
                txtUsername.Text = string.Empty ;
                txtPassword.Text = string.Empty;

                await Task.Delay(100);

                // Only the first two parts are used. "user1;ab-9" gives username "user1" and
                // password "ab-9"; "a;b;c" gives "a" and "b"; "a;" gives an empty password. A
                // typed username with ';' overrides the typed password.
                if (username.Contains(";"))
                {
                    var credentials = username.Split(';');
                    username = credentials[0];
                    password = credentials[1];
                }

                //---------- DorraTraVersionCode start

                DorraTraVersionCodeRequest dorraTraVersionCodeRequest = new DorraTraVersionCodeRequest();

                // Any exception here, including no connection or a non-numeric CurrentBuild in
                // Convert.ToInt32, is swallowed and the login continues. Example: installed build
                // "41" with server code 42 shows UpdatePage and returns null.
                try
                {
                    var versionCode = await dorraTraVersionCodeRequest.GetResponseAsync();
                    if (Convert.ToInt32(VersionTracking.CurrentBuild) < versionCode)
                    {
                        Application.Current.MainPage = new UpdatePage();
                        Application.Current.Properties["loginResponse"] = null;

                        animationView.IsVisible = false;

                        txtPassword.Text = "";
                        txtUsername.Text = "";
                        btnLogin.IsEnabled = true;
                        txtUsername.IsEnabled = true;
                        txtPassword.IsEnabled = true;
                        btnCamera.SetIsEnabled();

                        return null;
                    }
                }
                catch (Exception)
                {
                    // USE CASE: cannot connect to internet
                    // CONTINUE AS USUAL LOGIN
                }
                //---------- DorraTraVersionCode end

                var request = new Request(username, password);
                // StatusCode is read from the request object after the call. Status 500 and 400
                // are handled before responseContainer.Data is touched.
                var responseContainer = await request.GetResponseAsync();

                if (request.StatusCode == HttpStatusCode.InternalServerError)
                {
                    Application.Current.Properties["loginResponse"] = null;
                    animationView.IsVisible = false;

                    await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), slashToLineBreakConverter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));

                    btnLogin.IsEnabled = true;
                    txtUsername.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();

                    return false;
                }
                else if (request.StatusCode == HttpStatusCode.BadRequest)
                {
                    Application.Current.Properties["loginResponse"] = null;
                    animationView.IsVisible = false;

                    await DisplayAlert(lrm.GetValue("BadRequestBilingual"), slashToLineBreakConverter.Convert(lrm.GetValue("UsernameAndPasswordAreBothRequiredBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));

                    txtPassword.Text = "";
                    txtUsername.Text = "";
                    btnLogin.IsEnabled = true;
                    txtUsername.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();

                    return false;
                }

                // Read for every status other than 500 and 400. An empty Data list or a null
                // container throws here and ends in the outer catch with the server error alert.
                var response = responseContainer.Data[0];
                if (request.StatusCode == HttpStatusCode.OK)
                {
                    // Success needs a non-null response with LoggedIn set and at least one
                    // security group whose lowercased name is one of the two scanner group names.
                    // Otherwise the invalid-username alert is shown.
                    if (response != null && response.LoggedIn && response.SecurityGroups.Where(s => s.Name.ToLower() == "scanner_login_allow" || s.Name.ToLower() == "scanner_admin_allow").Count() > 0)
                    {
                        #region SET CULTURE START

                        Application.Current.Properties["loginResponse"] = response;
                        animationView.IsVisible = false;

                        // "EN" and "RO" set the culture directly. Any other stored language
                        // prompts the user, and true is returned either way, so the caller
                        // replaces MainPage afterwards.
                        switch (response.Language) 
                        { 
                            case "EN":
                                lrm.CurrentCulture = new CultureInfo("EN");
                                break;
                            case "RO":
                                lrm.CurrentCulture = new CultureInfo("RO");
                                break;
                            default:
                                // The buttons show the localized "English" and "Romanian" texts.
                                // The culture changes, and is saved to the server, only when the
                                // chosen text equals "EN" or "RO".
                                var language = await DisplayActionSheet(lrm.GetValue("ChooseLanguageBilingual"), lrm.GetValue("CancelBilingual"), null, new string[] { lrm.GetValue("English"), lrm.GetValue("Romanian") });
                                
                                if ((language == "EN" || language == "RO"))
                                {
                                    lrm.CurrentCulture = new CultureInfo(language);
                                    await new SetLanguageRequest(response.Username, language).GetResponseAsync(0);
                                    Application.Current.MainPage = new MainPage { BackgroundColor = Color.Black };
                                }

                                break;
                        }

                        #endregion SET CULTURE END

                        return true;
                    }
                    else
                    {
                        Application.Current.Properties["loginResponse"] = null;
                        animationView.IsVisible = false;
                        await DisplayAlert(lrm.GetValue("LoginFailureBilingual"), slashToLineBreakConverter.Convert(lrm.GetValue("InvalidUsernameBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                        txtUsername.Focus();

                        btnLogin.IsEnabled = true;
                        txtUsername.IsEnabled = true;
                        txtPassword.IsEnabled = true;
                        btnCamera.SetIsEnabled();

                        return false;
                    }
                }
                else
                {
                    Application.Current.Properties["loginResponse"] = null;
                    animationView.IsVisible = false;
                    await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), slashToLineBreakConverter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));

                    btnLogin.IsEnabled = true;
                    txtUsername.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();

                    return false;
                }
            }
            catch (Exception ex)
            {
                animationView.IsVisible = false;
                await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), slashToLineBreakConverter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));
                
                btnLogin.IsEnabled = true;
                txtUsername.IsEnabled = true;
                txtPassword.IsEnabled = true;
                btnCamera.SetIsEnabled();

                return false;
            }
        }

        /// <summary>
        /// Follows the same flow and return values as LoginAsync, using the tag serial number
        /// through NfcRequest instead of a username and password.
        /// </summary>
        private async Task<bool?> LoginNfcAsync(string serialNumber)
        {
            var slashToLineBreakConverter = new SlashToLineBreakConverter();

            try
            {
                animationView.IsVisible = true;
                btnLogin.IsEnabled = false;
                txtUsername.IsEnabled = false;
                txtPassword.IsEnabled = false;
                btnCamera.IsEnabled = false;
                txtUsername.Text = string.Empty;
                txtPassword.Text = string.Empty;
                await Task.Delay(100);

                //---------- DorraTraVersionCode start

                DorraTraVersionCodeRequest dorraTraVersionCodeRequest = new DorraTraVersionCodeRequest();

                // Not wrapped in its own try. A failure in the version request ends in the outer
                // catch and aborts the NFC login with the server error alert.
                var versionCode = await dorraTraVersionCodeRequest.GetResponseAsync();
                // The build comparison runs only when the version request reports OK, so any other
                // status skips the update check and proceeds to login.
                if (dorraTraVersionCodeRequest.StatusCode == HttpStatusCode.OK)
                {
                    if (Convert.ToInt32(VersionTracking.CurrentBuild) < versionCode)
                    {
                        Application.Current.MainPage = new UpdatePage();
                        Application.Current.Properties["loginResponse"] = null;

                        animationView.IsVisible = false;

                        txtPassword.Text = "";
                        txtUsername.Text = "";
                        btnLogin.IsEnabled = true;
                        txtUsername.IsEnabled = true;
                        txtPassword.IsEnabled = true;
                        btnCamera.SetIsEnabled();

                        return null;
                    }
                }

                //---------- DorraTraVersionCode end

                var request = new NfcRequest(serialNumber);
                // Status handling below matches LoginAsync: 500 and 400 return false before Data
                // is read.
                var responseContainer = await request.GetResponseAsync();

                if (request.StatusCode == HttpStatusCode.InternalServerError)
                {
                    Application.Current.Properties["loginResponse"] = null;
                    animationView.IsVisible = false;

                    await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), slashToLineBreakConverter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));

                    btnLogin.IsEnabled = true;
                    txtUsername.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();

                    return false;
                }
                else if (request.StatusCode == HttpStatusCode.BadRequest)
                {
                    Application.Current.Properties["loginResponse"] = null;
                    animationView.IsVisible = false;

                    await DisplayAlert(lrm.GetValue("BadRequestBilingual"), slashToLineBreakConverter.Convert(lrm.GetValue("UsernameAndPasswordAreBothRequiredBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));

                    txtPassword.Text = "";
                    txtUsername.Text = "";
                    btnLogin.IsEnabled = true;
                    txtUsername.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();
                    return false;
                }

                // An empty Data list or a null container throws here and ends in the outer catch.
                var response = responseContainer.Data[0];
                if (request.StatusCode == HttpStatusCode.OK)
                {
                    if (response != null && response.LoggedIn && response.SecurityGroups.Where(s => s.Name.ToLower() == "scanner_login_allow" || s.Name.ToLower() == "scanner_admin_allow").Count() > 0)
                    {
                        #region SET CULTURE START

                        Application.Current.Properties["loginResponse"] = response;
                        animationView.IsVisible = false;

                        // Same language handling as LoginAsync. An unrecognized language triggers
                        // the prompt, and true is still returned if the user cancels.
                        switch (response.Language)
                        {
                            case "EN":
                                lrm.CurrentCulture = new CultureInfo("EN");
                                break;
                            case "RO":
                                lrm.CurrentCulture = new CultureInfo("RO");
                                break;
                            default:
                                var language = await DisplayActionSheet(lrm.GetValue("ChooseLanguageBilingual"), lrm.GetValue("CancelBilingual"), null, new string[] { lrm.GetValue("English"), lrm.GetValue("Romanian") });
                                if ((language == "EN" || language == "RO"))
                                {
                                    lrm.CurrentCulture = new CultureInfo(language);
                                    await new SetLanguageRequest(response.Username, language).GetResponseAsync(0);
                                    Application.Current.MainPage = new MainPage { BackgroundColor = Color.Black };
                                }
                                break;
                        }

                        #endregion SET CULTURE END

                        return true;
                    }
                    else
                    {
                        Application.Current.Properties["loginResponse"] = null;
                        animationView.IsVisible = false;

                        await DisplayAlert(lrm.GetValue("LoginFailureBilingual"), slashToLineBreakConverter.Convert(lrm.GetValue("InvalidUsernameBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));

                        txtUsername.Focus();

                        btnLogin.IsEnabled = true;
                        txtUsername.IsEnabled = true;
                        txtPassword.IsEnabled = true;
                        btnCamera.SetIsEnabled();
                        return false;
                    }
                }
                else
                {
                    // Every status other than OK, 500 or 400 ends here with the server error
                    // alert.
                    Application.Current.Properties["loginResponse"] = null;
                    animationView.IsVisible = false;

                    await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), slashToLineBreakConverter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));

                    btnLogin.IsEnabled = true;
                    txtUsername.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    btnCamera.SetIsEnabled();
                    return false;
                }
            }
            catch (Exception ex)
            {
                animationView.IsVisible = false;

                await DisplayAlert(lrm.GetValue("ServerErrorBilingual"), slashToLineBreakConverter.Convert(lrm.GetValue("UnableToLoginBilingual"), typeof(string), null, null) as string, lrm.GetValue("OkBilingual"));

                btnLogin.IsEnabled = true;
                txtUsername.IsEnabled = true;
                txtPassword.IsEnabled = true;
                btnCamera.SetIsEnabled();
                return false;
            }
        }
    }
}

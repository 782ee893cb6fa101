using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DorraTra.Interfaces;
using DorraTra.Models.Authenticate;
using DorraTra.Views;
using Plugin.NFC;
using Xamarin.Forms;
using Xunit;

namespace DorraTra.Tests
{
    // S1-S9: logging in, database, language, version check, lock screen, NFC badge, About.
    public class LoginTests
    {
        [Fact]
        public void S1_password_login_opens_the_main_page_in_the_users_language()
        {
            using var app = new AppDriver();
            app.LogIn("admin", "admin1");
            Assert.IsType<MainPage>(app.Page);
            Assert.Equal("admin", (app.App.Properties["loginResponse"] as Response).Username);
            // The culture name is upper-cased before the comparison, so a lower-case name such as
            // ro passes as RO.
            Assert.Equal("RO", Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.CurrentCulture.Name.ToUpper());
        }

        [Theory]
        [InlineData("", "", "Bad request / Cerere greșită")]
        [InlineData("ana", "wrong", "Login failure / Autentificare eșuată")]
        [InlineData("office", "office1", "Login failure / Autentificare eșuată")] // no scanner group
        public void S1_a_refused_login_alerts_and_re_enables_the_fields(string user, string password, string alert)
        {
            using var app = new AppDriver();
            app.LogIn(user, password);
            // Dialogs.Single also proves that the refusal raised exactly one dialog and nothing
            // followed it.
            Assert.Equal(alert, app.Dialogs.Single().Title);
            AssertLoginPageReady(app);
        }

        [Fact]
        public void S1_an_unreachable_server_gives_the_server_error_alert()
        {
            using var app = new AppDriver();
            // Stopping the API before logging in makes the request fail to connect instead of
            // being refused, which the app reports under its own title.
            app.StopServer();
            app.LogIn("ana", "ana123");
            Assert.Equal("Server error / Eroare de server", app.Dialogs.Single().Title);
            AssertLoginPageReady(app);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void S2_a_scanned_or_typed_credential_logs_in(bool camera)
        {
            using var app = new AppDriver();
            // Both paths use the same user;password text. The scan must be queued before tapping
            // btnCamera, because the fake camera returns an empty string once its queue is empty.
            // The typed path puts the whole text into txtUsername and raises Completed on it.
            if (camera) { Camera.Scans.Enqueue("ana;ana123"); app.Tap("btnCamera"); }
            else { app.Type("txtUsername", "ana;ana123"); app.Enter("txtUsername"); }
            Assert.IsType<MainPage>(app.Page);
            Assert.Equal("ana", LoggedIn(app));
        }

        [Fact]
        public void S3_a_linked_nfc_badge_logs_in()
        {
            using var app = new AppDriver();
            // The test expects the seed to link this serial to ana.
            ReadBadge(app, "04A1B2C3");
            Assert.IsType<MainPage>(app.Page);
            Assert.Equal("ana", LoggedIn(app));
        }

        [Fact]
        public void S4_the_logo_chooses_the_database_and_colours_the_bars()
        {
            using var app = new AppDriver();
            // One Bars object serves both interfaces, so a single instance records both the status
            // and the navigation colour.
            var bars = new Bars();
            DependencyService.RegisterSingleton<IStatusBarColor>(bars);
            DependencyService.RegisterSingleton<INavigationBarColor>(bars);
            // VersionCode 1 in the test database keeps this login on MainPage, whereas S6, which
            // leaves the seed value, lands on UpdatePage.
            ApiServer.Data(app.Api, "test")["VersionCode"] = 1;
            // The logo is the only ImageButton in the login page's tree. The database choice is
            // answered from the queue, Live then Test, and each choice repaints both bars.
            var logo = All(app.Page).OfType<ImageButton>().Single();
            app.Answer("Live").Tap(logo);
            Assert.Equal(new[] { "#8b0000", "#FF000000" }, new[] { bars.Status, bars.Navigation });
            app.Answer("Test").Tap(logo);
            Assert.Equal(new[] { "#FF0000FF", "#FF0000FF" }, new[] { bars.Status, bars.Navigation });

            // RO answers ion's language prompt, and only the test database's record then holds it,
            // so the choice is saved to the database selected at login.
            app.Answer("RO").LogIn("ion", "ion123");
            Assert.IsType<MainPage>(app.Page);
            Assert.Equal("RO", Language(app, "test", "ion"));
            Assert.Null(Language(app, "live", "ion"));
        }

        [Fact]
        public void S5_a_user_without_language_chooses_it_once_and_changes_it_in_settings()
        {
            using var app = new AppDriver();
            app.Answer("RO").LogIn("ion", "ion123");
            Assert.Equal("Choose language / Alegeți limba", app.Dialogs.Single().Title);
            Assert.Equal("RO", Language(app, "live", "ion"));
            // Tab titles follow the chosen language: Depozit in Romanian here, and Warehouse after
            // switching to EN.
            Assert.Equal("Depozit", (app.Page as MainPage).Children[0].Title);

            LogOut(app);
            app.LogIn("ion", "ion123");
            // Dialogs is never cleared, so a single entry after the second login proves the
            // language prompt was not shown again.
            Assert.Single(app.Dialogs);
            var main = Assert.IsType<MainPage>(app.Page);
            // Setting CurrentPage directly shows the settings tab, where Language is found by
            // x:Name on the screen.
            main.CurrentPage = main.Children[3];
            app.Answer("EN").Tap("Language");
            Assert.Equal("EN", Language(app, "live", "ion"));
            Assert.Equal("Warehouse", (app.Page as MainPage).Children[0].Title);
        }

        [Fact]
        public void S5_cancelling_the_language_choice_saves_none()
        {
            using var app = new AppDriver();
            // Nothing is queued, so the language prompt gets its Cancel text. The login still
            // completes, but no Language is written for ion.
            app.LogIn("ion", "ion123");
            Assert.IsType<MainPage>(app.Page);
            Assert.Null(Language(app, "live", "ion"));
        }

        [Fact]
        public void S6_a_newer_version_on_the_server_opens_the_update_and_downloads_it()
        {
            using var app = new AppDriver();
            var downloader = new Downloader();
            DependencyService.RegisterSingleton<IDownloader>(downloader);
            DependencyService.RegisterSingleton<IStatusBarColor>(new Bars());
            DependencyService.RegisterSingleton<INavigationBarColor>(new Bars());
            // Choosing Test with the seed's VersionCode makes the version check send the user to
            // UpdatePage instead of MainPage.
            app.Answer("Test").Tap(All(app.Page).OfType<ImageButton>().Single());
            app.LogIn("ana", "ana123");
            Assert.IsType<UpdatePage>(app.Page);
            // loginResponse is null here, so an update leaves no one logged in.
            Assert.Null(app.App.Properties["loginResponse"]);
            Assert.Equal(ApiServer.Address(app.Api) + "/test/Files/DorraTra.apk", downloader.Url);
            Assert.NotEmpty(downloader.Bytes);
        }

        [Fact]
        public void S7_the_lock_screen_unlocks_for_the_same_user_and_logs_out()
        {
            using var app = new AppDriver();
            app.LogIn("ana", "ana123");
            Lock(app);
            // The lock popup has its own txtPassword and btnLogin, and Find reaches them because
            // Screen returns the top popup.
            app.Type("txtPassword", "ana123");
            app.Tap("btnLogin");
            // Unlocking returns to the page underneath, here the warehouse tab shown after login.
            app.Showing<WarehousePage>();

            Lock(app);
            ReadBadge(app, "04A1B2C3");
            app.Showing<WarehousePage>();

            Lock(app);
            app.Tap("btnLogout");
            var login = app.Showing<LoginPage>();
            // Logging out from the lock popup clears both fields and the stored Response.
            Assert.Equal("", app.Find<Entry>("txtUsername").Text);
            Assert.Equal("", app.Find<Entry>("txtPassword").Text);
            Assert.Null(app.App.Properties["loginResponse"]);
        }

        [Fact]
        public void S7_another_user_cannot_unlock()
        {
            using var app = new AppDriver();
            app.LogIn("ana", "ana123");
            Lock(app);
            Camera.Scans.Enqueue("admin;admin1");
            app.Tap("btnCamera");
            // The scanned credentials are valid but belong to admin, so the popup stays on top and
            // ana remains logged in.
            Assert.Equal("Wrong user", app.Dialogs.Single().Title);
            app.Showing<MyPopupPage>();
            Assert.Equal("ana", LoggedIn(app));
        }

        [Fact]
        public void S8_settings_links_the_next_badge_which_then_logs_in()
        {
            using var app = new AppDriver();
            app.LogIn("admin", "admin1");
            var main = Assert.IsType<MainPage>(app.Page);
            main.CurrentPage = main.Children[3];
            // NfcTag opens a page that waits for the next badge. Reading one links its serial to
            // admin in the live data and goes back to settings.
            app.Tap("NfcTag");
            app.Showing<NfcBadgePage>();
            ReadBadge(app, "0499AA01");
            app.Showing<SettingsPage>();
            Assert.Contains("0499AA01", ApiServer.Data(app.Api, "live")["Users"].AsArray().Single(u => (string)u["Username"] == "admin")["Badges"].AsArray().Select(b => (string)b));

            // After logging out, the newly linked serial alone logs admin in.
            LogOut(app);
            ReadBadge(app, "0499AA01");
            Assert.IsType<MainPage>(app.Page);
            Assert.Equal("admin", LoggedIn(app));
        }

        [Fact]
        public void S9_about_shows_the_version()
        {
            using var app = new AppDriver();
            app.LogIn("ana", "ana123");
            var main = Assert.IsType<MainPage>(app.Page);
            // Children[4] is the About tab. The version sits in a Span, so the page-scoped Find
            // overload is used, which calls FindByName without the Element assertion.
            main.CurrentPage = main.Children[4];
            Assert.Equal("1.0", app.Find<Span>(app.Screen, "SpanVersion").Text);
        }

        /// <summary>
        /// Used after a failed login: the login page must be showing, nobody may be logged in, and
        /// the username, password and login controls must be enabled again.
        /// </summary>
        static void AssertLoginPageReady(AppDriver app)
        {
            app.Showing<LoginPage>();
            Assert.Null(LoggedIn(app));
            Assert.All(new[] { "txtUsername", "txtPassword", "btnLogin" }, n => Assert.True(app.Find<VisualElement>(n).IsEnabled));
        }

        /// <summary>
        /// TryGetValue covers the key being absent before any login. A null value or one that is
        /// not a Response also gives null.
        /// </summary>
        static string LoggedIn(AppDriver app) => app.App.Properties.TryGetValue("loginResponse", out var r) ? (r as Response)?.Username : null;

        static string Language(AppDriver app, string db, string user) =>
            (string)ApiServer.Data(app.Api, db)["Users"].AsArray().Single(u => (string)u["Username"] == user)["Language"];

        static void ReadBadge(AppDriver app, string serial)
        {
            Assert.True(CrossNFC.Current.ReadTag(serial));
            app.Idle();
        }

        // Ten idle minutes, shortened: the lock timer fires at once, then goes back to ten minutes.
        static void Lock(AppDriver app)
        {
            // An interval of 20 ms makes the timer fire almost at once. The loop waits up to 100
            // rounds of 20 ms plus Idle for the popup, then restores 600000 ms, which is ten
            // minutes. Showing fails if the popup never appeared.
            app.LockTimer.Interval = 20;
            for (var i = 0; i < 100 && !(app.Screen is MyPopupPage); i++) { Thread.Sleep(20); app.Idle(); }
            app.LockTimer.Interval = 600000;
            app.Showing<MyPopupPage>();
        }

        // The lock screen's Logout, the app's only way back to the login page.
        static void LogOut(AppDriver app)
        {
            Lock(app);
            // btnLogout is on the lock popup, so Lock must run first.
            app.Tap("btnLogout");
            app.Showing<LoginPage>();
        }

        /// <summary>
        /// Walks the tree depth-first, the element itself first, so views without an x:Name, such
        /// as the logo, can be found by type.
        /// </summary>
        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(All));

        static readonly QrCamera camera = new QrCamera();
        /// <summary>
        /// Reading Camera registers the shared fake as the scanning service. Because the fake is
        /// static, a scan left in its queue carries into later tests.
        /// </summary>
        static QrCamera Camera { get { DependencyService.RegisterSingleton<IQrScanningService>(camera); return camera; } }

        sealed class QrCamera : IQrScanningService
        {
            public readonly Queue<string> Scans = new Queue<string>();
            /// <summary>
            /// An empty queue yields an empty string.
            /// </summary>
            public Task<string> ScanAsync() => Task.FromResult(Scans.Count > 0 ? Scans.Dequeue() : string.Empty);
        }

        sealed class Bars : IStatusBarColor, INavigationBarColor
        {
            /// <summary>
            /// Only the last colour passed to each interface is kept.
            /// </summary>
            public string Status, Navigation;
            public void ChangeStatusColor(string color) => Status = color;
            public void ChangeNavigationColor(string color) => Navigation = color;
        }

        sealed class Downloader : IDownloader
        {
            public string Url;
            public byte[] Bytes;
            /// <summary>
            /// Records the URL and downloads it with a new HttpClient. A failed request throws out
            /// of the test instead of returning false.
            /// </summary>
            public async Task<bool> DownloadFile(string url)
            {
                Url = url;
                using (var http = new HttpClient()) Bytes = await http.GetByteArrayAsync(url);
                return true;
            }
        }
    }
}

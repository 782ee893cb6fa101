using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorraTra.Tests
{
    // Runs the real App under the Forms stand-in against the API stand-in (fresh seed, free loopback port),
    // and drives it as a user would.
    public sealed class AppDriver : IDisposable
    {
        readonly WebApplication api;
        readonly MainThreadContext ui;
        readonly Queue<string> answers = new Queue<string>();
        public readonly List<DialogRequest> Dialogs = new List<DialogRequest>();
        public readonly App App;

        public AppDriver()
        {
            // Cleared first so the API server starts without capturing a UI context left on this
            // thread by an earlier test.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // Port 0 lets the OS pick a free port. Address then reports the one actually bound.
            api = ApiServer.Start("http://127.0.0.1:0");
            // Set ahead of creating the App so it is in place when the App starts.
            Environment.SetEnvironmentVariable("DORRATRA_API", ApiServer.Address(api));
            ui = MainThreadContext.Install();
            // Every dialog is recorded. Once the queued answers run out, each one gets its cancel
            // text.
            PlatformHost.Dialog = r => { Dialogs.Add(r); return Task.FromResult(answers.Count > 0 ? answers.Dequeue() : r.Cancel); };
            Application.Current = App = new App();
            App.SendStart();
            // The constructor returns only after start-up work has run.
            Idle();
        }

        public Page Page => App.TopPage;

        // The API stand-in behind the app, e.g. ApiServer.Data(app.Api, "live").
        public WebApplication Api => api;

        // The servers become unreachable.
        public void StopServer() => Task.Run(() => api.StopAsync()).GetAwaiter().GetResult();

        // The login page's ten-minute lock timer (a test may shorten its Interval).
        public System.Timers.Timer LockTimer => (System.Timers.Timer)typeof(DorraTra.Views.LoginPage).GetField("timer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(typeof(App).GetField("loginPage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(App));

        // The page the user sees: the top popup, else the current page of the current tab / navigation stack.
        public Page Screen
        {
            get
            {
                var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
                // An open popup hides every page beneath it.
                if (popups.Count > 0) return popups[popups.Count - 1];
                var page = App.TopPage;
                while (page?.VisiblePage != null) page = page.VisiblePage;
                return page;
            }
        }

        public T Showing<T>() where T : Page => Assert.IsType<T>(Screen);

        // Answers the next dialogs in order (button text, or a prompt's text).
        public AppDriver Answer(params string[] texts) { foreach (var t in texts) answers.Enqueue(t); return this; }

        /// <summary>
        /// Thirty seconds is the limit. A hang fails the test instead of blocking the run.
        /// </summary>
        public void Idle() => Assert.True(ui.RunUntilIdle(TimeSpan.FromSeconds(30)), "the app did not become idle");

        public T Find<T>(Page page, string name) where T : Element => page.FindByName<T>(name);
        public T Find<T>(string name) where T : Element => Assert.IsAssignableFrom<T>(Screen.FindByName(name));

        public void Type(string entry, string text) { Find<Entry>(entry).Text = text; Idle(); }
        public void Enter(string entry) { Find<Entry>(entry).SendCompleted(); Idle(); }

        // Taps a button, image button, toolbar item or a view with a tap gesture, found by x:Name on the screen.
        public void Tap(string name) => Tap(Find<Element>(name));

        public void Tap(Element element)
        {
            switch (element)
            {
                case Button b: b.SendClicked(); break;
                case ImageButton i: i.SendClicked(); break;
                case ToolbarItem t: t.Activate(); break;
                // Copied with ToList so a tap handler that changes the recognizers does not break
                // the loop.
                case View v: foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v); break;
            }
            Idle();
        }

        // Taps the screen's toolbar item whose type is T (AddToolbarItem, RefreshToolbarItem...).
        public void TapToolbar<T>() where T : ToolbarItem => Tap(Screen.ToolbarItems.OfType<T>().First());

        public void Select(string list, int row) { Find<ListView>(list).NotifyRowTapped(row); Idle(); }
        public void Select(ListView list, int row) { list.NotifyRowTapped(row); Idle(); }

        /// <summary>
        /// PopAsync is not awaited. Idle runs its posted work.
        /// </summary>
        public void Back() { if (!App.SendBackButtonPressed()) Screen.Navigation.PopAsync(); Idle(); }

        // Logs in from the login page with a password.
        public AppDriver LogIn(string user, string password)
        {
            Type("txtUsername", user);
            Type("txtPassword", password);
            Tap("btnLogin");
            return this;
        }

        public void Dispose()
        {
            // Nothing of this app may reach the next one: its lock timer, popups and NFC listeners.
            LockTimer.Stop();
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
            App.SendSleep();
            PlatformHost.Dialog = null;
            Application.Current = null;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // Blocking here does not wait on the UI queue, because the context was cleared just
            // before.
            api.StopAsync().GetAwaiter().GetResult();
        }
    }
}

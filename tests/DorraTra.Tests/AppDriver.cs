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
            api = ApiServer.Start("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("DORRATRA_API", ApiServer.Address(api));
            ui = MainThreadContext.Install();
            PlatformHost.Dialog = r => { Dialogs.Add(r); return Task.FromResult(answers.Count > 0 ? answers.Dequeue() : r.Cancel); };
            Application.Current = App = new App();
            App.SendStart();
            Idle();
        }

        public Page Page => App.TopPage;

        // Answers the next dialogs in order (button text, or a prompt's text).
        public AppDriver Answer(params string[] texts) { foreach (var t in texts) answers.Enqueue(t); return this; }

        public void Idle() => Assert.True(ui.RunUntilIdle(TimeSpan.FromSeconds(30)), "the app did not become idle");

        public T Find<T>(Page page, string name) where T : Element => page.FindByName<T>(name);

        public void Type(Entry entry, string text) { entry.Text = text; Idle(); }
        public void Enter(Entry entry) { entry.SendCompleted(); Idle(); }
        public void Tap(Button button) { button.SendClicked(); Idle(); }

        public void Dispose()
        {
            PlatformHost.Dialog = null;
            Application.Current = null;
            api.StopAsync().GetAwaiter().GetResult();
        }
    }
}

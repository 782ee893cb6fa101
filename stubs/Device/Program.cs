// Stands in for the phone: the Android head project (its start, platform services and user input) and the program's start.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DorraTra.Interfaces;
using Microsoft.AspNetCore.Builder;
using Plugin.Media;
using Plugin.NFC;
using Rg.Plugins.Popup.Services;
using Stormlion.PhotoBrowser;
using Xamarin.Forms;

static class Phone
{
    public sealed class Dialog
    {
        public string Kind, Title, Message, Initial, Cancel;
        public List<string> Choices;
        public TaskCompletionSource<string> Answer;
        public Picker Picker;
        public bool Modal => Kind != "Snackbar";
    }

    public sealed class BarColors : IStatusBarColor, INavigationBarColor
    {
        public string Status, Navigation;
        public void ChangeStatusColor(string color) => Status = color;
        public void ChangeNavigationColor(string color) => Navigation = color;
    }

    public sealed class SoftwareKeyboard : ISoftwareKeyboardService
    {
        public bool IsKeyboardVisible { get; set; }
    }

    // The camera's QR scan: the text of the user's next `scan TEXT` (one typed before is used first).
    public sealed class QrCamera : IQrScanningService
    {
        readonly Queue<string> scans = new Queue<string>();
        TaskCompletionSource<string> waiting;
        IDisposable wait;

        public bool IsOpen => waiting != null;

        public Task<string> ScanAsync()
        {
            // A scan typed before the camera opens is returned at once, while a real camera only
            // delivers codes it sees after it opens.
            if (scans.Count > 0) return Task.FromResult(scans.Dequeue());
            waiting = new TaskCompletionSource<string>();
            wait = PlatformHost.WaitForUser();
            return waiting.Task;
        }

        public void Scan(string text)
        {
            if (waiting == null) { scans.Enqueue(text); Note("scan kept for the next camera scan: " + text); return; }
            Close(text);
        }

        public void Close(string text)
        {
            var w = waiting;
            waiting = null;
            wait.Dispose();
            w.SetResult(text);
        }
    }

    public sealed class Downloader : IDownloader
    {
        public async Task<bool> DownloadFile(string url)
        {
            try
            {
                var dir = Environment.GetEnvironmentVariable("DORRATRA_DOWNLOADS") ?? Path.Combine(Path.GetTempPath(), "DorraTra-downloads");
                Directory.CreateDirectory(dir);
                var path = Path.GetFullPath(Path.Combine(dir, Path.GetFileName(new Uri(url).LocalPath)));
                using (var http = new HttpClient())
                    File.WriteAllBytes(path, await http.GetByteArrayAsync(url));
                Note("downloaded " + url + " to " + path);
                return true;
            }
            catch (Exception e)
            {
                Note("download of " + url + " failed: " + e.Message);
                return false;
            }
        }
    }

    public static readonly BarColors Bars = new BarColors();
    public static readonly SoftwareKeyboard Keyboard = new SoftwareKeyboard();
    public static readonly QrCamera Camera = new QrCamera();
    public static readonly List<Dialog> Dialogs = new List<Dialog>();
    static readonly List<string> notes = new List<string>();
    static MainThreadContext ctx;

    public static void Note(string s) { lock (notes) notes.Add(s); }
    public static List<string> TakeNotes() { lock (notes) { var l = notes.ToList(); notes.Clear(); return l; } }

    static void Main()
    {
        ctx = MainThreadContext.Install();

        DependencyService.RegisterSingleton<IQrScanningService>(Camera);
        DependencyService.RegisterSingleton<IStatusBarColor>(Bars);
        DependencyService.RegisterSingleton<INavigationBarColor>(Bars);
        DependencyService.RegisterSingleton<ISoftwareKeyboardService>(Keyboard);
        DependencyService.RegisterSingleton<IDownloader>(new Downloader());
        PlatformHost.Dialog = ShowDialog;
        PhotoBrowser.Shown += b => Note("photo browser shows: " + string.Join(", ", b.Photos.Select(p => p.URL + (string.IsNullOrEmpty(p.Title) ? "" : " (" + p.Title + ")"))));

        WebApplication api = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DORRATRA_API")))
        {
            api = Task.Run(() => ApiServer.Start("http://127.0.0.1:0")).Result;
            Environment.SetEnvironmentVariable("DORRATRA_API", ApiServer.Address(api));
        }
        Console.WriteLine("API stand-in: " + Environment.GetEnvironmentVariable("DORRATRA_API"));

        var app = new DorraTra.App();
        Application.Current = app;
        app.SendStart();
        Settle();
        Screen.Print();

        var input = new BlockingCollection<string>();
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) input.Add(l); input.CompleteAdding(); }) { IsBackground = true }.Start();
        while (true)
        {
            // Wait for a command; meanwhile run what the app posts by itself (timers) and show the screen again.
            string line;
            while (!input.TryTake(out line, 100))
            {
                if (input.IsCompleted) { line = null; break; }
                if (ctx.QueuedWork > 0) { Settle(); Screen.Print(); }
            }
            if (line == null || line.Trim() == "quit") break;
            if (line.Trim() == "") continue;
            if (Console.IsInputRedirected) Console.WriteLine("> " + line.Trim());
            try { Run(line.Trim()); }
            catch (Exception e) { Console.WriteLine("!! " + e); }
            Settle();
            Screen.Print();
        }
        if (api != null) Task.Run(() => api.StopAsync()).Wait();
        Environment.Exit(0);
    }

    static void Settle()
    {
        while (true)
        {
            try
            {
                if (!ctx.RunUntilIdle(TimeSpan.FromSeconds(30))) Console.WriteLine("(the app is still busy after 30 s)");
                return;
            }
            catch (Exception e) { Console.WriteLine("!! unhandled exception (Android would close the app): " + e); }
        }
    }

    static Task<string> ShowDialog(DialogRequest r)
    {
        // Toasts are only added to the notes and never drawn on screen as Android does. The
        // returned task completes at once with null.
        if (r.Kind == "Toast") { Note("toast: " + r.Message); return Task.FromResult<string>(null); }
        var choices = new List<string>();
        if (r.Kind == "ActionSheet" && r.Destruction != null) choices.Add(r.Destruction);
        if (r.Buttons != null) choices.AddRange(r.Buttons);
        if (r.Kind != "ActionSheet" && r.Accept != null) choices.Add(r.Accept);
        if (r.Cancel != null) choices.Add(r.Cancel);
        var d = new Dialog { Kind = r.Kind, Title = r.Title, Message = r.Message, Initial = r.InitialValue, Cancel = r.Cancel, Choices = choices, Answer = new TaskCompletionSource<string>() };
        Dialogs.Add(d);
        return d.Answer.Task;
    }

    static void Close(Dialog d, string answer)
    {
        Dialogs.Remove(d);
        d.Answer?.SetResult(answer);
    }

    public static Dialog Modal => Dialogs.LastOrDefault(d => d.Modal);

    static void Run(string line)
    {
        var sp = line.IndexOf(' ');
        var cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
        var rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();

        // Android's OnUserInteraction.
        (Application.Current as DorraTra.App)?.RestartTimer();

        if (int.TryParse(cmd, out var choice)) { Answer(choice); return; }
        switch (cmd)
        {
            case "answer":
                var p = Dialogs.LastOrDefault(x => x.Kind == "Prompt");
                if (p == null) Note("no prompt is open");
                else Close(p, rest);
                return;
            case "scan":
                DismissSnackbars();
                Camera.Scan(rest);
                return;
            case "nfc":
                if (!CrossNFC.Current.ReadTag(rest)) Note("NFC is not listening: the tag goes unnoticed");
                return;
            case "photo":
                if (!File.Exists(rest)) { Note("no such file: " + rest); return; }
                // Unlike a phone camera, the next photo is an existing file chosen by its path.
                CrossMedia.NextPhotoPath = Path.GetFullPath(rest);
                Note("the camera's next photo is " + CrossMedia.NextPhotoPath);
                return;
            case "back":
                Back();
                return;
        }
        if (Modal != null) { Note("a " + Modal.Kind + " is open: answer it by its number (or back)"); return; }
        DismissSnackbars();

        var args = rest.Split(' ', 2);
        int.TryParse(args[0], out var n);
        var item = Screen.Item(n);
        switch (cmd)
        {
            case "tab":
                var tab = Screen.Tab(n);
                if (tab == null) { Note("no tab " + n); return; }
                ((TabbedPage)tab.Parent).CurrentPage = tab;
                return;
            case "tap":
                Tap(item, n);
                return;
            case "select":
                if (item is Screen.Row row) row.List.NotifyRowTapped(row.Index);
                else Note(n + " is not a list row");
                return;
            case "type":
                if (!(item is Entry en)) { Note(n + " is not an entry"); return; }
                if (!en.IsEnabled) { Note("entry " + n + " is disabled"); return; }
                en.Focus();
                en.Text = args.Length > 1 ? args[1] : "";
                return;
            case "enter":
                if (!(item is Entry ent)) { Note(n + " is not an entry"); return; }
                ent.SendCompleted();
                return;
            default:
                Note("commands: tap N, type N TEXT, enter N, select N, tab N, back, N (answer the dialog), answer TEXT, scan TEXT, nfc SERIAL, photo FILE, quit");
                return;
        }
    }

    static void Tap(object item, int n)
    {
        if (item is VisualElement v && !v.IsEnabled) { Note(n + " is disabled"); return; }
        switch (item)
        {
            case Screen.Row row: row.List.NotifyRowTapped(row.Index); break;
            case ToolbarItem t: if (t.IsEnabled) t.Activate(); break;
            case Button b: b.SendClicked(); break;
            case ImageButton ib: ib.SendClicked(); break;
            case Entry en: en.Focus(); break;
            case Picker p:
                Dialogs.Add(new Dialog { Kind = "Picker", Title = p.Title, Choices = p.Items.ToList(), Picker = p });
                break;
            case View view:
                foreach (var g in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(view);
                break;
            default: Note("nothing numbered " + n); break;
        }
    }

    static void Answer(int choice)
    {
        var d = Modal ?? Dialogs.LastOrDefault();
        if (d == null || choice < 1 || choice > d.Choices.Count) { Note("no such choice: " + choice); return; }
        if (d.Picker != null) { Dialogs.Remove(d); d.Picker.SelectedIndex = choice - 1; return; }
        var answer = d.Choices[choice - 1];
        if (d.Kind == "Prompt") answer = choice == 1 ? d.Initial ?? "" : null;
        Close(d, answer);
    }

    static void DismissSnackbars()
    {
        foreach (var s in Dialogs.Where(d => !d.Modal).ToList()) Close(s, null);
    }

    // Android's back button: closes a dialog or the camera, else the popup's or the page's own back.
    static void Back()
    {
        var d = Modal;
        if (d != null) { if (d.Picker != null) Dialogs.Remove(d); else Close(d, d.Kind == "Prompt" ? null : d.Cancel); return; }
        if (Camera.IsOpen) { Camera.Close(string.Empty); return; }
        DismissSnackbars();
        var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
        if (popup != null)
        {
            if (!popup.SendBackButtonPressed()) PopupNavigation.Instance.PopAsync();
            return;
        }
        if (!Application.Current.SendBackButtonPressed()) Note("nothing to go back to (Android would leave the app)");
    }
}

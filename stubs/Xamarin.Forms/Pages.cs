// Stand-in for Xamarin.Forms: pages, the application, toolbar items and dialogs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page));

        readonly ObservableCollection<ToolbarItem> toolbarItems = new ObservableCollection<ToolbarItem>();
        bool hasAppeared;

        public Page()
        {
            toolbarItems.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (ToolbarItem t in e.NewItems) t.Parent = this;
                if (e.OldItems != null) foreach (ToolbarItem t in e.OldItems) if (t.Parent == this) t.Parent = null;
            };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        public IList<ToolbarItem> ToolbarItems => toolbarItems;
        public INavigation Navigation => new NavigationProxy(this);
        public bool HasAppeared => hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        // The page a container shows (NavigationPage: its top page, TabbedPage: its current tab).
        public virtual Page VisiblePage => null;

        public void SendAppearing()
        {
            if (hasAppeared) return;
            hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            VisiblePage?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!hasAppeared) return;
            VisiblePage?.SendDisappearing();
            hasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        internal override void PropagateBindingContext()
        {
            base.PropagateBindingContext();
            foreach (var t in toolbarItems) SetInheritedBindingContext(t, BindingContext);
        }

        /// <summary>
        /// This stub shows no dialog. The answer comes from PlatformHost.RequestAsync, and with no
        /// Dialog handler set it is the Cancel text. Xamarin.Forms instead displays a platform
        /// alert and waits for the user.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
            => PlatformHost.RequestAsync(new DialogRequest { Kind = "Alert", Title = title, Message = message, Cancel = cancel });

        /// <summary>
        /// The result is true only when the returned text equals accept, so with no Dialog handler
        /// this alert gives false.
        /// </summary>
        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var answer = await PlatformHost.RequestAsync(new DialogRequest { Kind = "Alert", Title = title, Message = message, Accept = accept, Cancel = cancel });
            return answer != null && answer == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => PlatformHost.RequestAsync(new DialogRequest { Kind = "ActionSheet", Title = title, Cancel = cancel, Destruction = destruction, Buttons = buttons?.ToList() ?? new List<string>() });

        /// <summary>
        /// placeholder, maxLength and keyboard are ignored by this stub, unlike Xamarin.Forms,
        /// which applies them to the prompt's entry field.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null,
            int maxLength = -1, Keyboard keyboard = default(Keyboard), string initialValue = "")
            => PlatformHost.RequestAsync(new DialogRequest { Kind = "Prompt", Title = title, Message = message, Accept = accept, Cancel = cancel, InitialValue = initialValue });
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveChild((Element)o); ((Element)b).AddChild((Element)n); });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IEnumerable<Element> LogicalChildren { get { if (Content != null) yield return Content; } }
    }

    public class NavigationPage : Page
    {
        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root) { Push(root); }

        public Page CurrentPage => stack.LastOrDefault();
        public Page RootPage => stack.FirstOrDefault();
        public override Page VisiblePage => CurrentPage;
        public override IEnumerable<Element> LogicalChildren => stack.ToList();

        void Push(Page page)
        {
            if (stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            stack.Add(page);
            AddChild(page);
        }

        /// <summary>
        /// The animated flag is ignored here and the returned task is already complete, while
        /// Xamarin.Forms can animate the transition.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            if (HasAppeared) old?.SendDisappearing();
            Push(page);
            if (HasAppeared) page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            if (HasAppeared) page.SendDisappearing();
            stack.Remove(page);
            RemoveChild(page);
            if (HasAppeared) CurrentPage?.SendAppearing();
            return Task.FromResult(page);
        }

        public void RemovePage(Page page)
        {
            if (!stack.Contains(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            if (page == CurrentPage) { PopAsync(false); return; }
            stack.Remove(page);
            RemoveChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (stack.Count > 1) { PopAsync(); return true; }
            return false;
        }
    }

    [ContentProperty("Children")]
    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ObservableCollection<T> children = new ObservableCollection<T>();
        T current;

        protected MultiPage()
        {
            children.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (T p in e.OldItems) RemoveChild(p);
                if (e.NewItems != null) foreach (T p in e.NewItems) AddChild(p);
                if (current == null || !children.Contains(current)) CurrentPage = children.FirstOrDefault();
            };
        }

        public IList<T> Children => children;
        public override IEnumerable<Element> LogicalChildren => children.ToList();
        public override Page VisiblePage => current;

        public T CurrentPage
        {
            get => current;
            set
            {
                if (current == value) return;
                var old = current;
                if (HasAppeared) old?.SendDisappearing();
                current = value;
                if (HasAppeared) value?.SendAppearing();
                OnPropertyChanged(nameof(CurrentPage));
                OnPropertyChanged(nameof(SelectedItem));
                CurrentPageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object SelectedItem
        {
            get => current;
            set { if (value is T p && children.Contains(p)) CurrentPage = p; }
        }

        public event EventHandler CurrentPageChanged;

        protected override bool OnBackButtonPressed() => current != null && current.SendBackButtonPressed();
    }

    public class TabbedPage : MultiPage<Page>
    {
    }

    public class Application : Element
    {
        static Application current;
        Page mainPage;
        ResourceDictionary resources;
        readonly List<Page> modalStack = new List<Page>();
        bool started;

        public Application() { current = this; }

        public static Application Current { get => current; set => current = value; }
        /// <summary>
        /// Here Properties is a plain in-memory dictionary, while Xamarin.Forms loads it from
        /// device storage and can save it with SavePropertiesAsync.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set { resources = value; RefreshDynamicResources(); } }
        internal override ResourceDictionary OwnResources => resources;
        public IReadOnlyList<Page> ModalStack => modalStack.ToList();
        public override IEnumerable<Element> LogicalChildren { get { if (mainPage != null) yield return mainPage; foreach (var m in modalStack) yield return m; } }

        public Page MainPage
        {
            get => mainPage;
            // A null MainPage is accepted here, whereas Xamarin.Forms throws
            // ArgumentNullException.
            set
            {
                if (mainPage == value) return;
                var old = mainPage;
                if (started && modalStack.Count == 0) old?.SendDisappearing();
                if (old != null) RemoveChild(old);
                mainPage = value;
                if (value != null) AddChild(value);
                OnPropertyChanged(nameof(MainPage));
                if (started && modalStack.Count == 0) value?.SendAppearing();
            }
        }

        // The page on screen: the top modal page, else MainPage.
        public Page TopPage => modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : mainPage;

        // What the platform calls: start shows MainPage (Appearing), sleep hides it.
        public void SendStart() { started = true; TopPage?.SendAppearing(); }
        public void SendSleep() { TopPage?.SendDisappearing(); }

        public bool SendBackButtonPressed()
        {
            var top = TopPage;
            if (top == null) return false;
            if (top.SendBackButtonPressed()) return true;
            if (modalStack.Count > 0) { PopModal(); return true; }
            return false;
        }

        internal Task PushModal(Page page)
        {
            if (started) TopPage?.SendDisappearing();
            modalStack.Add(page);
            AddChild(page);
            if (started) page.SendAppearing();
            return Task.CompletedTask;
        }

        internal Page PopModal()
        {
            if (modalStack.Count == 0) return null;
            var page = modalStack[modalStack.Count - 1];
            if (started) page.SendDisappearing();
            modalStack.RemoveAt(modalStack.Count - 1);
            RemoveChild(page);
            if (started) TopPage?.SendAppearing();
            return page;
        }
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem));
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public event EventHandler Clicked;

        /// <summary>
        /// Activate only raises Clicked. The Xamarin.Forms MenuItem also has Command and
        /// CommandParameter and executes that command when activated.
        /// </summary>
        public void Activate()
        {
            OnClicked();
        }

        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItem() { }
    }

    public sealed class DialogRequest
    {
        public string Kind; // "Alert", "ActionSheet", "Prompt", "Toast", "Snackbar"
        public string Title;
        public string Message;
        public string Accept;
        public string Cancel;
        public string Destruction;
        public IList<string> Buttons;
        public string InitialValue;
    }

    public static class PlatformHost
    {
        static int pending, waits;

        // Answers every dialog: the text of the chosen button (Accept/Cancel/Destruction/one of Buttons), the prompt's text, or null (dismissed).
        public static Func<DialogRequest, Task<string>> Dialog;

        // Dialogs whose answer is awaited, plus the waits marked by WaitForUser (the app waits for the user).
        public static int PendingDialogs => pending + waits;

        public static Action<Uri> OpenUri;

        public static Task<string> RequestAsync(DialogRequest request)
        {
            var dialog = Dialog;
            if (dialog == null) return Task.FromResult(request.Kind == "Prompt" ? null : request.Cancel);
            System.Threading.Interlocked.Increment(ref pending);
            Task<string> t;
            try { t = dialog(request) ?? Task.FromResult<string>(null); }
            catch { System.Threading.Interlocked.Decrement(ref pending); throw; }
            if (t.IsCompleted) { System.Threading.Interlocked.Decrement(ref pending); return t; }
            t.ContinueWith(_ => System.Threading.Interlocked.Decrement(ref pending), TaskContinuationOptions.ExecuteSynchronously);
            return t;
        }

        // For other waits on the user (a camera scan, an NFC tag): counts as a pending dialog until disposed.
        public static IDisposable WaitForUser()
        {
            System.Threading.Interlocked.Increment(ref waits);
            return new Wait();
        }

        sealed class Wait : IDisposable
        {
            int done;
            public void Dispose() { if (System.Threading.Interlocked.Exchange(ref done, 1) == 0) System.Threading.Interlocked.Decrement(ref waits); }
        }
    }
}

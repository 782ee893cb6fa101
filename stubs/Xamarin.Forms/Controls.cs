// Stand-in for Xamarin.Forms: controls (Label, Entry, Button, ImageButton, Image, Picker, ListView and cells).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    static class Bindable
    {
        public static BindableProperty Create<TOwner, TValue>(string name, object def = null, BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, typeof(TValue), typeof(TOwner), def, mode, propertyChanged: changed);
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = Bindable.Create<Label, string>(nameof(Text));
        public static readonly BindableProperty FormattedTextProperty = Bindable.Create<Label, FormattedString>(nameof(FormattedText), changed: (b, o, n) =>
            { ((Element)b).RemoveChild((Element)o); ((Element)b).AddChild((Element)n); });
        public static readonly BindableProperty TextColorProperty = Bindable.Create<Label, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Bindable.Create<Label, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = Bindable.Create<Label, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = Bindable.Create<Label, string>(nameof(FontFamily));
        public static readonly BindableProperty LineBreakModeProperty = Bindable.Create<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Bindable.Create<Label, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = Bindable.Create<Label, TextAlignment>(nameof(VerticalTextAlignment));
        public static readonly BindableProperty TextTransformProperty = Bindable.Create<Label, TextTransform>(nameof(TextTransform), TextTransform.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }
        public override IEnumerable<Element> LogicalChildren { get { if (FormattedText != null) yield return FormattedText; } }
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        readonly ObservableCollection<Span> spans = new ObservableCollection<Span>();
        public FormattedString()
        {
            spans.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (Span x in e.OldItems) RemoveChild(x);
                if (e.NewItems != null) foreach (Span x in e.NewItems) AddChild(x);
            };
        }
        public IList<Span> Spans => spans;
        public override IEnumerable<Element> LogicalChildren => spans.ToList();
        public override string ToString() => string.Concat(spans.Select(s => s.Text));
    }

    [ContentProperty("Text")]
    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = Bindable.Create<Span, string>(nameof(Text), "");
        public static readonly BindableProperty ForegroundColorProperty = Bindable.Create<Span, Color>(nameof(ForegroundColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Bindable.Create<Span, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = Bindable.Create<Span, FontAttributes>(nameof(FontAttributes));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color ForegroundColor { get => (Color)GetValue(ForegroundColorProperty); set => SetValue(ForegroundColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = Bindable.Create<InputView, string>(nameof(Text), null, BindingMode.TwoWay);
        public static readonly BindableProperty PlaceholderProperty = Bindable.Create<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderColorProperty = Bindable.Create<InputView, Color>(nameof(PlaceholderColor), Color.Default);
        public static readonly BindableProperty TextColorProperty = Bindable.Create<InputView, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty KeyboardProperty = Bindable.Create<InputView, Keyboard>(nameof(Keyboard), Keyboard.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = Bindable.Create<Entry, bool>(nameof(IsPassword));
        public static readonly BindableProperty FontSizeProperty = Bindable.Create<Entry, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Bindable.Create<Entry, TextAlignment>(nameof(HorizontalTextAlignment));

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public event EventHandler Completed;

        public void SendCompleted()
        {
            if (!IsEnabled) return;
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    // Button: Command (IsEnabled follows CanExecute), Clicked.
    static class Clickable
    {
        public static readonly object CommandOwner = new object();
        public static void CommandChanged(BindableObject b, object o, object n)
        {
            var ve = (VisualElement)b;
            EventHandler h = (s, e) => Update(ve);
            if (o is ICommand oc && Handlers.TryGetValue(ve, out var old)) { oc.CanExecuteChanged -= old; Handlers.Remove(ve); }
            if (n is ICommand nc) { nc.CanExecuteChanged += h; Handlers.Add(ve, h); }
            Update(ve);
        }
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, EventHandler> Handlers = new System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, EventHandler>();
        public static void Update(VisualElement ve)
        {
            var (cmd, par) = ve is Button bt ? (bt.Command, bt.CommandParameter) : (null, null);
            ve.PopOverride(CommandOwner, VisualElement.IsEnabledProperty);
            if (cmd != null && !cmd.CanExecute(par)) ve.PushOverride(CommandOwner, VisualElement.IsEnabledProperty, false);
        }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = Bindable.Create<Button, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = Bindable.Create<Button, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Bindable.Create<Button, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = Bindable.Create<Button, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = Bindable.Create<Button, string>(nameof(FontFamily));
        public static readonly BindableProperty BorderColorProperty = Bindable.Create<Button, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = Bindable.Create<Button, double>(nameof(BorderWidth), -1d);
        public static readonly BindableProperty PaddingProperty = Bindable.Create<Button, Thickness>(nameof(Padding));
        public static readonly BindableProperty CommandProperty = Bindable.Create<Button, ICommand>(nameof(Command), changed: Clickable.CommandChanged);
        public static readonly BindableProperty CommandParameterProperty = Bindable.Create<Button, object>(nameof(CommandParameter), changed: (b, o, n) => Clickable.Update((VisualElement)b));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Clicked;

        public void SendClicked()
        {
            if (!IsEnabled) return;
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = Bindable.Create<ImageButton, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = Bindable.Create<ImageButton, Aspect>(nameof(Aspect));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public event EventHandler Clicked;

        public void SendClicked()
        {
            if (!IsEnabled) return;
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = Bindable.Create<Image, ImageSource>(nameof(Source));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = Bindable.Create<Picker, string>(nameof(Title));
        public static readonly BindableProperty TitleColorProperty = Bindable.Create<Picker, Color>(nameof(TitleColor), Color.Default);
        public static readonly BindableProperty TextColorProperty = Bindable.Create<Picker, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Bindable.Create<Picker, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty ItemsSourceProperty = Bindable.Create<Picker, IList>(nameof(ItemsSource), changed: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged(), coerceValue: (b, v) => ((Picker)b).Clamp((int)v));
        public static readonly BindableProperty SelectedItemProperty = Bindable.Create<Picker, object>(nameof(SelectedItem), null, BindingMode.TwoWay,
            (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));

        readonly ObservableCollection<string> items = new ObservableCollection<string>();
        BindingBase itemDisplayBinding;
        bool syncing;

        public Picker()
        {
            items.CollectionChanged += (s, e) => { if (!syncing) { SelectedIndex = Clamp(SelectedIndex); } };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        // The texts shown: Items itself, or one per ItemsSource item through ItemDisplayBinding.
        public IList<string> Items => items;
        public BindingBase ItemDisplayBinding { get => itemDisplayBinding; set { itemDisplayBinding = value; ResetItems(); } }

        int Clamp(int i) => i < -1 ? -1 : i >= items.Count ? items.Count - 1 : i;

        void OnItemsSourceChanged(IList o, IList n)
        {
            if (o is INotifyCollectionChanged oc) oc.CollectionChanged -= SourceChanged;
            if (n is INotifyCollectionChanged nc) nc.CollectionChanged += SourceChanged;
            ResetItems();
        }

        void SourceChanged(object s, NotifyCollectionChangedEventArgs e) => ResetItems();

        void ResetItems()
        {
            var src = ItemsSource;
            // Setting ItemsSource to null returns here, so the previous Items texts and the
            // selection stay as they were. Xamarin.Forms clears Items in that case.
            if (src == null) return;
            syncing = true;
            items.Clear();
            foreach (var x in src) items.Add(DisplayText(x));
            syncing = false;
            var i = Clamp(SelectedIndex);
            if (i != SelectedIndex) SelectedIndex = i;
            else SelectedItem = i < 0 ? null : src[i];
        }

        string DisplayText(object item)
        {
            if (itemDisplayBinding == null || item == null) return item?.ToString();
            var b = (Binding)itemDisplayBinding;
            var h = new DisplayHolder();
            h.SetBinding(DisplayHolder.TextProperty, new Binding(b.Path, BindingMode.OneWay, b.Converter, item));
            return (string)h.GetValue(DisplayHolder.TextProperty);
        }

        sealed class DisplayHolder : BindableObject
        {
            public static readonly BindableProperty TextProperty = Bindable.Create<DisplayHolder, string>("Text");
        }

        void OnSelectedIndexChanged()
        {
            var i = SelectedIndex;
            var src = ItemsSource;
            SelectedItem = i < 0 ? null : src != null ? src[i] : items[i];
        }

        void OnSelectedItemChanged(object item)
        {
            var src = ItemsSource;
            var i = item == null ? -1 : src != null ? src.IndexOf(item) : items.IndexOf(item as string);
            SelectedIndex = i;
        }
    }

    public class Cell : Element
    {
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;
        public View View
        {
            get => view;
            set { if (view == value) return; RemoveChild(view); view = value; AddChild(view); OnPropertyChanged(); }
        }
        public override IEnumerable<Element> LogicalChildren { get { if (view != null) yield return view; } }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = Bindable.Create<TextCell, string>(nameof(Text));
        public static readonly BindableProperty DetailProperty = Bindable.Create<TextCell, string>(nameof(Detail));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    }

    /// <summary>
    /// Tap arguments carry no data in this stub. In Xamarin.Forms they expose the tapped Item, its
    /// Group and its ItemIndex. Here the item is reachable only through SelectedItem or the tapped
    /// row's BindingContext.
    /// </summary>
    public class ItemTappedEventArgs : EventArgs
    {
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = Bindable.Create<ListView, IEnumerable>(nameof(ItemsSource), changed: (b, o, n) => ((ListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = Bindable.Create<ListView, DataTemplate>(nameof(ItemTemplate), changed: (b, o, n) => ((ListView)b).Realize());
        public static readonly BindableProperty SelectedItemProperty = Bindable.Create<ListView, object>(nameof(SelectedItem), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectionModeProperty = Bindable.Create<ListView, ListViewSelectionMode>(nameof(SelectionMode), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = Bindable.Create<ListView, bool>(nameof(HasUnevenRows));
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = Bindable.Create<ListView, bool>(nameof(IsPullToRefreshEnabled));

        readonly List<Cell> rows = new List<Cell>();

        public ListView() { }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }

        // One realised cell per item of ItemsSource (BindingContext = the item), in order.
        public IReadOnlyList<Cell> Rows => rows.ToList();
        public override IEnumerable<Element> LogicalChildren => rows.ToList();

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        // What the platform calls when the user taps row `index`.
        public void NotifyRowTapped(int index)
        {
            if (index < 0 || index >= rows.Count) return;
            var cell = rows[index];
            var item = cell.BindingContext;
            if (SelectionMode != ListViewSelectionMode.None) SetValueCore(SelectedItemProperty, item, true);
            ItemTapped?.Invoke(this, new ItemTappedEventArgs());
        }

        void OnItemsSourceChanged(IEnumerable o, IEnumerable n)
        {
            if (o is INotifyCollectionChanged oc) oc.CollectionChanged -= SourceChanged;
            if (n is INotifyCollectionChanged nc) nc.CollectionChanged += SourceChanged;
            Realize();
        }

        void SourceChanged(object s, NotifyCollectionChangedEventArgs e) => Realize();

        /// <summary>
        /// Every change of source, template or observed collection rebuilds all cells at once, one
        /// per item. Xamarin.Forms creates cells as rows are needed.
        /// </summary>
        void Realize()
        {
            foreach (var c in rows) RemoveChild(c);
            rows.Clear();
            var src = ItemsSource;
            if (src == null) return;
            foreach (var item in src.Cast<object>().ToList())
            {
                var content = ItemTemplate != null ? ItemTemplate.CreateContent() : new TextCell { Text = item?.ToString() };
                // A template whose content is a View gets wrapped in a ViewCell here. A
                // Xamarin.Forms ListView expects its ItemTemplate to produce a Cell and fails on a
                // bare View.
                var cell = content as Cell ?? new ViewCell { View = content as View };
                cell.BindingContext = item;
                rows.Add(cell);
                AddChild(cell);
            }
        }
    }
}

// Stand-in for Xamarin.Forms: layouts (StackLayout, Grid, ScrollView, Frame, ContentView).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>
    /// No measuring or arranging of children happens in this stub; only Padding is stored, while
    /// Xamarin.Forms layouts size and place their children.
    /// </summary>
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ObservableCollection<T> children = new ObservableCollection<T>();

        protected Layout()
        {
            children.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (T v in e.OldItems) RemoveChild(v);
                if (e.NewItems != null) foreach (T v in e.NewItems) AddChild(v);
            };
        }

        public virtual IList<T> Children => children;
        public override IEnumerable<Element> LogicalChildren => children.ToList();
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public RowDefinition() { }
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public ColumnDefinition() { }
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinitionCollection : List<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection());

        GridElements children;

        public new IGridList<View> Children => children ??= new GridElements(base.Children);
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        public interface IGridList<T> : IList<T> where T : View
        {
            /// <summary>
            /// Only this three-argument Add exists here; Xamarin.Forms also offers overloads taking
            /// right and bottom bounds, plus AddHorizontal and AddVertical.
            /// </summary>
            void Add(View view, int left, int top);
        }

        sealed class GridElements : IGridList<View>
        {
            readonly IList<View> inner;
            public GridElements(IList<View> inner) { this.inner = inner; }
            public void Add(View view, int left, int top) { SetColumn(view, left); SetRow(view, top); inner.Add(view); }
            public View this[int index] { get => inner[index]; set => inner[index] = value; }
            public int Count => inner.Count;
            public bool IsReadOnly => false;
            public void Add(View item) => inner.Add(item);
            public void Clear() => inner.Clear();
            public bool Contains(View item) => inner.Contains(item);
            public void CopyTo(View[] array, int arrayIndex) => inner.CopyTo(array, arrayIndex);
            public IEnumerator<View> GetEnumerator() => inner.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => inner.GetEnumerator();
            public int IndexOf(View item) => inner.IndexOf(item);
            public void Insert(int index, View item) => inner.Insert(index, item);
            public bool Remove(View item) => inner.Remove(item);
            public void RemoveAt(int index) => inner.RemoveAt(index);
        }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveChild((Element)o); ((Element)b).AddChild((Element)n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IEnumerable<Element> LogicalChildren { get { if (Content != null) yield return Content; } }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        public Frame() { Padding = new Thickness(20); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveChild((Element)o); ((Element)b).AddChild((Element)n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IEnumerable<Element> LogicalChildren { get { if (Content != null) yield return Content; } }
    }
}

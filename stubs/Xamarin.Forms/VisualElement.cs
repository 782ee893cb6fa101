// Stand-in for Xamarin.Forms: visual elements, views, gestures, animations (completing at once).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement), null);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => { ((Style)o)?.Unapply((VisualElement)b); ((Style)n)?.Apply((VisualElement)b); });

        static VisualElement focused;
        ResourceDictionary resources;
        readonly ObservableCollection<TriggerBase> triggers = new ObservableCollection<TriggerBase>();

        public VisualElement()
        {
            triggers.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (TriggerBase t in e.OldItems) t.Detach(this);
                if (e.NewItems != null) foreach (TriggerBase t in e.NewItems) t.Attach(this);
            };
        }

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public double Width => WidthRequest;
        public double Height => HeightRequest;
        public IList<TriggerBase> Triggers => triggers;
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set { resources = value; RefreshDynamicResources(); }
        }
        internal override ResourceDictionary OwnResources => resources;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        public bool Focus()
        {
            if (focused == this) return true;
            focused?.Unfocus();
            focused = this;
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (focused == this) focused = null;
            if (!IsFocused) return;
            SetValue(IsFocusedProperty, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        public static VisualElement FocusedElement => focused;

        internal override void PropagateBindingContext()
        {
            base.PropagateBindingContext();
            foreach (var t in triggers) t.ContextChanged(this);
        }

        protected virtual void OnSizeAllocated(double width, double height) { }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public abstract class Behavior : BindableObject { }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        readonly ObservableCollection<IGestureRecognizer> gestures = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            gestures.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (var g in e.NewItems) if (g is Element el) { el.Parent = this; }
            };
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => gestures;

        internal override void PropagateBindingContext()
        {
            base.PropagateBindingContext();
            foreach (var g in gestures) if (g is BindableObject b) SetInheritedBindingContext(b, BindingContext);
        }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer));
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public TapGestureRecognizer() { }
        public TapGestureRecognizer(Action<View> tappedCallback) { Tapped += (s, e) => tappedCallback((View)s); }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler Tapped;

        public void SendTapped(View sender)
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public static class ViewExtensions
    {
        static Task<bool> Done() => Task.FromResult(false);
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) { view.Opacity = opacity; return Done(); }
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.Scale = scale; return Done(); }
        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) { view.Rotation = rotation; return Done(); }
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null) { view.TranslationX = x; view.TranslationY = y; return Done(); }
        public static void CancelAnimations(this VisualElement view) { }
    }

    public class Easing
    {
        readonly Func<double, double> f;
        public Easing(Func<double, double> easingFunc) { f = easingFunc; }
        public double Ease(double v) => f(v);
        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinIn = new Easing(x => x), SinOut = new Easing(x => x), SinInOut = new Easing(x => x);
        public static readonly Easing CubicIn = new Easing(x => x), CubicOut = new Easing(x => x), CubicInOut = new Easing(x => x);
        public static readonly Easing BounceIn = new Easing(x => x), BounceOut = new Easing(x => x), SpringIn = new Easing(x => x), SpringOut = new Easing(x => x);
    }
}

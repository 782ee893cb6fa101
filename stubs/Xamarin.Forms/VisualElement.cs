// Stand-in for Xamarin.Forms: visual elements, views, gestures, easings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement), null);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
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
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        /// <summary>
        /// Width is just WidthRequest here, -1 unless set. In Xamarin.Forms it is the width given
        /// by layout.
        /// </summary>
        public double Width => WidthRequest;
        public IList<TriggerBase> Triggers => triggers;

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set { resources = value; RefreshDynamicResources(); }
        }
        internal override ResourceDictionary OwnResources => resources;

        public event EventHandler<FocusEventArgs> Focused;

        /// <summary>
        /// Focus here always succeeds and tracks one static focused element, while Xamarin.Forms
        /// asks the platform and returns whether focus was taken.
        /// </summary>
        public bool Focus()
        {
            if (focused == this) return true;
            focused?.Unfocus();
            focused = this;
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs());
            return true;
        }

        /// <summary>
        /// No Unfocused event is raised in this stub, unlike Xamarin.Forms.
        /// </summary>
        public void Unfocus()
        {
            if (focused == this) focused = null;
            if (!IsFocused) return;
            SetValue(IsFocusedProperty, false);
        }

        internal override void PropagateBindingContext()
        {
            base.PropagateBindingContext();
            foreach (var t in triggers) t.ContextChanged(this);
        }

        /// <summary>
        /// This stub has no layout, so nothing calls OnSizeAllocated, whereas Xamarin.Forms calls
        /// it when an element gets its size.
        /// </summary>
        protected virtual void OnSizeAllocated(double width, double height) { }
    }

    public class FocusEventArgs : EventArgs
    {
    }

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

        public TapGestureRecognizer() { }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        /// <summary>
        /// The command gets null rather than a CommandParameter, and no Tapped event is raised,
        /// unlike in Xamarin.Forms.
        /// </summary>
        public void SendTapped(View sender)
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(null)) cmd.Execute(null);
        }
    }

    public class Easing
    {
        /// <summary>
        /// The easing function is discarded here, so SinIn and SinOut carry no curve, while in
        /// Xamarin.Forms they follow sine curves.
        /// </summary>
        public Easing(Func<double, double> easingFunc) { }
        public static readonly Easing SinIn = new Easing(x => x), SinOut = new Easing(x => x);
    }
}

// Stand-in for Xamarin.Forms: bindable objects and properties.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    /// <summary>
    /// Lacks the OneWayToSource and OneTime modes that Xamarin.Forms' BindingMode has, so only
    /// these three can be chosen here.
    /// </summary>
    public enum BindingMode { Default, TwoWay, OneWay }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate DefaultCreator;

        /// <summary>
        /// Takes no validateValue or propertyChanging callback, both of which Xamarin.Forms' Create
        /// accepts, so properties made here are never validated and give no changing notice.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay,
            BindingPropertyChangedDelegate propertyChanged = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                Changed = propertyChanged, Coerce = coerceValue, DefaultCreator = defaultValueCreator
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay,
            BindingPropertyChangedDelegate propertyChanged = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged, coerceValue, defaultValueCreator);
        }

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    /// <summary>
    /// Unlike Xamarin.Forms' BindableObject, this one has no PropertyChanging or
    /// BindingContextChanged event, no OnBindingContextChanged override point, and no ClearValue or
    /// read-only property keys.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        class Slot
        {
            public object Value; public bool IsSet; public object StyleValue; public bool StyleSet;
            public BindingExpression Binding; public string DynamicKey; public object Created; public bool HasCreated;
            public List<KeyValuePair<object, object>> Overrides;
        }

        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null, propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
        bool contextIsInherited = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty p, bool create)
        {
            if (!slots.TryGetValue(p, out var s) && create) slots[p] = s = new Slot();
            return s;
        }

        object Effective(BindableProperty p, Slot s)
        {
            if (s == null) return DefaultOf(p, null);
            if (s.Overrides != null && s.Overrides.Count > 0) return s.Overrides[s.Overrides.Count - 1].Value;
            if (s.IsSet) return s.Value;
            if (s.StyleSet) return s.StyleValue;
            return DefaultOf(p, s);
        }

        object DefaultOf(BindableProperty p, Slot s)
        {
            if (p.DefaultCreator == null) return p.DefaultValue;
            s ??= GetSlot(p, true);
            if (!s.HasCreated) { s.Created = p.DefaultCreator(this); s.HasCreated = true; }
            return s.Created;
        }

        public object GetValue(BindableProperty property) => Effective(property, GetSlot(property, false));

        public void SetValue(BindableProperty property, object value)
        {
            var s = GetSlot(property, false);
            if (s?.Binding != null)
            {
                var mode = s.Binding.Mode;
                if (mode == BindingMode.OneWay) RemoveBinding(property);
            }
            SetValueCore(property, value, true);
        }

        internal void SetValueCore(BindableProperty property, object value, bool fromTarget)
        {
            // A value that can't be converted to the property's type is stored as the property's
            // default value here, whereas Xamarin.Forms logs a warning and leaves the property
            // unchanged.
            value = BindingExpression.ConvertTo(value, property.ReturnType, property.DefaultValue);
            if (property.Coerce != null) value = property.Coerce(this, value);
            var s = GetSlot(property, true);
            var old = Effective(property, s);
            if (property == BindingContextProperty && fromTarget) contextIsInherited = false;
            ApplyChange(property, s, old, () => { s.Value = value; s.IsSet = true; });
            if (fromTarget && s.Binding != null) s.Binding.PushBack();
        }

        void ApplyChange(BindableProperty property, Slot s, object old, Action change)
        {
            change();
            var now = Effective(property, s);
            if (ReferenceEquals(old, now) || (property != BindingContextProperty && Equals(old, now))) return;
            property.Changed?.Invoke(this, old, now);
            OnPropertyChanged(property.PropertyName);
        }

        internal void SetStyleValue(BindableProperty property, object value, bool set)
        {
            var s = GetSlot(property, true);
            var old = Effective(property, s);
            ApplyChange(property, s, old, () => { s.StyleValue = set ? BindingExpression.ConvertTo(value, property.ReturnType, property.DefaultValue) : null; s.StyleSet = set; });
        }

        internal void PushOverride(object owner, BindableProperty property, object value)
        {
            var s = GetSlot(property, true);
            var old = Effective(property, s);
            ApplyChange(property, s, old, () => (s.Overrides ??= new List<KeyValuePair<object, object>>()).Add(new KeyValuePair<object, object>(owner, BindingExpression.ConvertTo(value, property.ReturnType, property.DefaultValue))));
        }

        internal void PopOverride(object owner, BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s?.Overrides == null) return;
            var i = s.Overrides.FindIndex(kv => kv.Key == owner);
            if (i < 0) return;
            var old = Effective(property, s);
            ApplyChange(property, s, old, () => s.Overrides.RemoveAt(i));
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (binding == null) { RemoveBinding(targetProperty); return; }
            var s = GetSlot(targetProperty, true);
            s.Binding?.Unapply();
            s.Binding = new BindingExpression(this, targetProperty, binding);
            s.Binding.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s?.Binding == null) return;
            s.Binding.Unapply();
            s.Binding = null;
        }

        internal object InheritedContext;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null) return;
            bindable.InheritedContext = value;
            var s = bindable.GetSlot(BindingContextProperty, true);
            if (s.Binding != null) { s.Binding.Apply(); return; }
            if (!bindable.contextIsInherited) return;
            var old = bindable.Effective(BindingContextProperty, s);
            bindable.ApplyChange(BindingContextProperty, s, old, () => { s.Value = value; s.IsSet = true; });
        }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            SetValueCore(property, value, false);
        }

        void BindingContextChangedCore()
        {
            foreach (var kv in new List<KeyValuePair<BindableProperty, Slot>>(slots))
                if (kv.Value.Binding != null && kv.Key != BindingContextProperty && kv.Value.Binding.Binding is Binding b && b.Source == null) kv.Value.Binding.Apply();
            PropagateBindingContext();
        }

        internal virtual void PropagateBindingContext() { }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        internal void SetDynamicKey(BindableProperty property, string key) => GetSlot(property, true).DynamicKey = key;

        internal IEnumerable<KeyValuePair<BindableProperty, string>> DynamicKeys()
        {
            foreach (var kv in slots) if (kv.Value.DynamicKey != null) yield return new KeyValuePair<BindableProperty, string>(kv.Key, kv.Value.DynamicKey);
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default)
            => self.SetBinding(targetProperty, new Binding(path, mode));
    }
}

// Stand-in for Xamarin.Forms: styles, setters and data/multi triggers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal void Apply(BindableObject target, object owner)
        {
            if (Value is BindingBase b) { target.SetBinding(Property, b); return; }
            target.PushOverride(owner, Property, Value);
        }

        internal void Unapply(BindableObject target, object owner)
        {
            if (Value is BindingBase) { target.RemoveBinding(Property); return; }
            target.PopOverride(owner, Property);
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        IEnumerable<Setter> AllSetters() => Setters;
        IEnumerable<TriggerBase> AllTriggers() => Triggers;

        internal void Apply(VisualElement target)
        {
            foreach (var s in AllSetters())
            {
                if (s.Value is BindingBase b) target.SetBinding(s.Property, b);
                else target.SetStyleValue(s.Property, s.Value, true);
            }
            foreach (var t in AllTriggers()) target.Triggers.Add(t);
        }

        internal void Unapply(VisualElement target)
        {
            foreach (var s in AllSetters()) target.SetStyleValue(s.Property, null, false);
            foreach (var t in AllTriggers()) target.Triggers.Remove(t);
        }
    }

    public abstract class TriggerBase : BindableObject
    {
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        // Per attached element: one watcher per condition and whether the setters are applied.
        class State { public List<Watcher> Watchers = new List<Watcher>(); public bool Active; }
        readonly Dictionary<VisualElement, State> states = new Dictionary<VisualElement, State>();

        internal abstract IEnumerable<(BindingBase binding, BindableProperty property, object value)> ConditionList();

        internal void Attach(VisualElement element)
        {
            if (states.ContainsKey(element)) return;
            var st = new State();
            states[element] = st;
            foreach (var c in ConditionList())
            {
                var w = new Watcher(c.value, () => Evaluate(element));
                if (c.binding != null)
                {
                    SetInheritedBindingContext(w, element.BindingContext);
                    w.SetBinding(Watcher.ValueProperty, c.binding);
                }
                st.Watchers.Add(w);
            }
            Evaluate(element);
        }

        internal void Detach(VisualElement element)
        {
            if (!states.TryGetValue(element, out var st)) return;
            foreach (var w in st.Watchers) w.RemoveBinding(Watcher.ValueProperty);
            if (st.Active) foreach (var s in Setters) s.Unapply(element, this);
            states.Remove(element);
        }

        internal void ContextChanged(VisualElement element)
        {
            if (!states.TryGetValue(element, out var st)) return;
            foreach (var w in st.Watchers) SetInheritedBindingContext(w, element.BindingContext);
        }

        void Evaluate(VisualElement element)
        {
            if (!states.TryGetValue(element, out var st)) return;
            bool on = st.Watchers.Count > 0 && st.Watchers.All(w => w.Holds);
            if (on == st.Active) return;
            st.Active = on;
            foreach (var s in Setters)
            {
                if (on) s.Apply(element, this);
                else s.Unapply(element, this);
            }
        }

        internal sealed class Watcher : BindableObject
        {
            public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(object), typeof(Watcher), null,
                propertyChanged: (b, o, n) => ((Watcher)b).changed());
            readonly object expected; readonly Action changed;
            public Watcher(object expected, Action changed) { this.expected = expected; this.changed = changed; }
            public bool Holds => Matches(GetValue(ValueProperty), expected);
        }

        internal static bool Matches(object actual, object expected)
        {
            if (Equals(actual, expected)) return true;
            if (actual == null || expected == null) return false;
            if (expected is string s && BindingExpression.TryConvert(s, actual.GetType(), out var c) && Equals(actual, c)) return true;
            return string.Equals(actual.ToString(), expected.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }

    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        public DataTrigger(Type targetType) { TargetType = targetType; }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }
        internal override IEnumerable<(BindingBase, BindableProperty, object)> ConditionList() { yield return (Binding, null, Value); }
    }

    [ContentProperty("Setters")]
    public sealed class MultiTrigger : TriggerBase
    {
        public MultiTrigger(Type targetType) { TargetType = targetType; }
        public IList<Condition> Conditions { get; } = new List<Condition>();
        internal override IEnumerable<(BindingBase, BindableProperty, object)> ConditionList()
        {
            foreach (var c in Conditions)
            {
                // In this stub any condition that is not a BindingCondition is skipped, so a
                // PropertyCondition in a MultiTrigger has no effect, unlike Xamarin.Forms, where
                // MultiTrigger also evaluates property conditions.
                if (c is BindingCondition bc) yield return (bc.Binding, null, bc.Value);
            }
        }
    }

    public abstract class Condition { }

    public sealed class BindingCondition : Condition
    {
        public BindingBase Binding { get; set; }
        public object Value { get; set; }
    }
}

// Stand-in for Xamarin.Forms: elements, the logical tree, resources and name scopes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        Element parent;

        public string StyleId { get; set; }

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                parent = value;
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                RefreshDynamicResources();
                OnPropertyChanged(nameof(Parent));
            }
        }

        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        public IEnumerable<Element> Descendants()
        {
            foreach (var c in LogicalChildren)
            {
                if (c == null) continue;
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        protected virtual void OnChildAdded(Element child) { child.Parent = this; }
        protected virtual void OnChildRemoved(Element child) { if (child.Parent == this) child.Parent = null; }

        internal void AddChild(Element child) { if (child != null) OnChildAdded(child); }
        internal void RemoveChild(Element child) { if (child != null) OnChildRemoved(child); }

        internal override void PropagateBindingContext()
        {
            foreach (var c in LogicalChildren.ToList())
                if (c != null) SetInheritedBindingContext(c, BindingContext);
        }

        internal virtual ResourceDictionary OwnResources => null;

        public bool TryGetResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var r = e.OwnResources;
                if (r != null && r.TryGetValue(key, out value)) return true;
                if (e is Application) { value = null; return false; }
            }
            var app = Application.Current;
            if (app != null && app.Resources != null && app.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            SetDynamicKey(property, key);
            if (TryGetResource(key, out var v)) SetValue(property, v);
        }

        internal void RefreshDynamicResources()
        {
            foreach (var kv in DynamicKeys().ToList())
                if (TryGetResource(kv.Value, out var v)) SetValue(kv.Key, v);
            foreach (var c in LogicalChildren.ToList()) c?.RefreshDynamicResources();
        }

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null) return scope.FindByName(name);
            }
            return null;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> inner = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var v)) return v;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set => inner[key] = value;
        }
        public ICollection<string> Keys => inner.Keys;
        public ICollection<object> Values => inner.Values;
        public int Count => inner.Count;
        public bool IsReadOnly => false;
        public void Add(string key, object value) => inner.Add(key, value);
        public void Add(KeyValuePair<string, object> item) => inner.Add(item.Key, item.Value);
        public void Clear() => inner.Clear();
        public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Contains(item);
        public bool ContainsKey(string key) => inner.ContainsKey(key);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)inner).CopyTo(array, arrayIndex);
        public bool Remove(string key) => inner.Remove(key);
        public bool Remove(KeyValuePair<string, object> item) => inner.Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => inner.GetEnumerator();
        /// <summary>
        /// Only this dictionary's own entries are searched; there are no merged dictionaries,
        /// unlike Xamarin.Forms, whose lookup also searches them.
        /// </summary>
        public bool TryGetValue(string key, out object value)
        {
            return inner.TryGetValue(key, out value);
        }
    }

    public class DataTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
        public Func<object> LoadTemplate { get; set; }
        public object CreateContent()
        {
            // With no LoadTemplate this returns null, where Xamarin.Forms throws
            // InvalidOperationException.
            return LoadTemplate?.Invoke();
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);

        public object FindByName(string name) => names.TryGetValue(name, out var o) ? o : null;
        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }
    }
}

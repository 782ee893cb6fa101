// Stand-in for Xamarin.Forms.Xaml: the reader behind LoadFromXaml (elements, properties, content, templates, names).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    sealed partial class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";

        readonly object root;
        readonly Assembly assembly;
        readonly INameScope scope = new NameScope();
        readonly XamlLoader outer;              // the page's loader, when this one builds a DataTemplate's content
        List<object> ancestors;                 // the objects being built, outermost first (for StaticResource)

        public XamlLoader(object root, Assembly assembly, XamlLoader outer = null, List<object> ancestors = null)
        {
            this.root = root; this.assembly = assembly; this.outer = outer;
            this.ancestors = ancestors ?? new List<object>();
        }

        public void LoadRoot(XElement xaml)
        {
            if (root is BindableObject b)
                NameScope.SetNameScope(b, scope);
            Apply(root, xaml);
        }

        static bool Ignored(XName name)
        {
            var ns = name.NamespaceName;
            return ns == X.NamespaceName || ns.StartsWith("http://schemas.openxmlformats.org/markup-compatibility", StringComparison.Ordinal)
                || ns.StartsWith(FormsNs + "/design", StringComparison.Ordinal) || ns == "http://www.w3.org/2000/xmlns/";
        }

        static bool IsPropertyElement(XElement e) => e.Name.LocalName.Contains(".");

        object Build(XElement el)
        {
            if (el.Name == XName.Get("OnPlatform", FormsNs))
                return OnPlatform(el);
            var type = ResolveType(el.Name, el, el.Attribute(X + "TypeArguments")?.Value);
            if (type == typeof(DataTemplate))
                return Template(el);
            var text = el.HasElements ? "" : el.Value.Trim();
            if (text.Length > 0 && ContentProperty(type) == null && !el.Attributes().Any(a => !a.IsNamespaceDeclaration && !Ignored(a.Name)))
            {
                return ConvertString(text, type, el, null);
            }
            var used = new HashSet<string>();
            object obj;
            try { obj = Create(type, el, used); }
            catch (Exception e) when (!(e is XamlParseException)) { throw Error(el, $"cannot create {type.FullName}: {(e.InnerException ?? e).Message}", e); }
            Apply(obj, el, used);
            return obj;
        }

        // No parameterless constructor (DataTrigger, Style ...): the one whose parameters the attributes name (targetType = TargetType).
        object Create(Type type, XElement el, HashSet<string> used)
        {
            if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(type);
            var attrs = el.Attributes().Where(a => a.Name.Namespace == XNamespace.None).ToList();
            foreach (var c in type.GetConstructors())
            {
                var ps = c.GetParameters();
                var found = ps.Select(p => attrs.FirstOrDefault(a => string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                if (ps.Length == 0 || found.Any(a => a == null))
                    continue;
                var args = ps.Select((p, i) => Value(found[i].Value, p.ParameterType, el)).ToArray();
                foreach (var a in found)
                    used.Add(a.Name.LocalName);
                return c.Invoke(args);
            }
            throw Error(el, $"{type.Name} has no constructor the attributes can fill");
        }

        // <OnPlatform x:TypeArguments="T" Android="..."/>: the Android value.
        object OnPlatform(XElement el)
        {
            var type = TypeByName(el.Attribute(X + "TypeArguments")?.Value ?? "x:Object", el);
            // Only the Android attribute is read here. Xamarin.Forms picks the value for the
            // running platform and also reads On child elements, which this stub does not.
            string value = (string)el.Attribute("Android");
            return Value(value, type, el);
        }

        object Value(string text, Type type, XElement el)
        {
            var v = ParseValue(text, el);
            return v is string s ? ConvertString(s, type, el, null) : v;
        }

        // A DataTemplate builds its content again for each use, with its own name scope.
        object Template(XElement el)
        {
            var content = el.Elements().Where(e => !IsPropertyElement(e) && !Ignored(e.Name)).ToList();
            if (content.Count == 0)
                return new DataTemplate();
            if (content.Count > 1)
                throw Error(el, "a DataTemplate takes one content element");
            var saved = new List<object>(ancestors);
            return new DataTemplate(() =>
            {
                var inner = new XamlLoader(root, assembly, this, new List<object>(saved));
                var o = inner.Build(content[0]);
                if (o is BindableObject b)
                    NameScope.SetNameScope(b, inner.scope);
                return o;
            });
        }

        void Apply(object obj, XElement el, HashSet<string> used = null)
        {
            ancestors.Add(obj);
            try
            {
                var name = (string)el.Attribute(X + "Name");
                if (name != null)
                    scope.RegisterName(name, obj);
                var children = el.Elements().Where(c => !Ignored(c.Name)).ToList();
                // Resources first, so the attributes and children can use them.
                foreach (var c in children.Where(c => IsPropertyElement(c) && c.Name.LocalName.EndsWith(".Resources")))
                    PropertyElement(obj, c);
                foreach (var a in el.Attributes().Where(a => !a.IsNamespaceDeclaration && !Ignored(a.Name) && used?.Contains(a.Name.LocalName) != true)
                             .OrderBy(a => a.Name.LocalName == "TargetType" || a.Name.LocalName == "Property" ? 0 : 1))
                    Attribute(obj, el, a.Name, a.Value);
                foreach (var c in children)
                {
                    if (!IsPropertyElement(c))
                        Content(obj, c);
                    else if (!c.Name.LocalName.EndsWith(".Resources"))
                        PropertyElement(obj, c);
                }
            }
            finally { ancestors.RemoveAt(ancestors.Count - 1); }
        }

        void Attribute(object obj, XElement el, XName name, string text)
        {
            var local = name.LocalName;
            var dot = local.IndexOf('.');
            if (dot > 0)
            {
                var ns = name.NamespaceName == "" ? el.GetDefaultNamespace() : name.Namespace;
                var owner = ResolveType(ns + local.Substring(0, dot), el);
                var bp = Bindable(owner, local.Substring(dot + 1)) ?? throw Error(el, $"{owner.Name} has no attached property {local}");
                SetBindable((BindableObject)obj, bp, ParseValue(text, el), el);
                return;
            }
            var ev = obj.GetType().GetEvent(local);
            if (ev != null)
            {
                AddHandler(obj, ev, text, el);
                return;
            }
            SetMember(obj, local, ParseValue(text, el), el);
        }

        // Clicked="Button_Clicked": the root's (the page's) method of that name.
        void AddHandler(object obj, EventInfo ev, string method, XElement el)
        {
            for (var t = root.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (m == null)
                    continue;
                var d = m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m) : Delegate.CreateDelegate(ev.EventHandlerType, root, m);
                ev.AddEventHandler(obj, d);
                return;
            }
            throw Error(el, $"{root.GetType().Name} has no method {method} for {ev.Name}");
        }

        void PropertyElement(object obj, XElement pe)
        {
            var local = pe.Name.LocalName;
            var dot = local.IndexOf('.');
            var prop = local.Substring(dot + 1);
            foreach (var c in pe.Elements().Where(c => !Ignored(c.Name)))
                SetOrAdd(obj, prop, c);
        }

        void Content(object obj, XElement c)
        {
            if (obj is ResourceDictionary rd)
            {
                AddResource(rd, c, Build(c));
                return;
            }
            var prop = ContentProperty(obj.GetType()) ?? throw Error(c, $"{obj.GetType().Name} takes no content");
            SetOrAdd(obj, prop, c);
        }

        // Sets the property to the element's value, or adds the value to the collection the property holds.
        void SetOrAdd(object obj, string prop, XElement c)
        {
            var type = obj.GetType();
            var pi = ClrProperty(type, prop);
            var bp = obj is BindableObject ? Bindable(type, prop) : null;
            var ptype = pi?.PropertyType ?? bp?.ReturnType ?? throw Error(c, $"{type.Name} has no property {prop}");
            var current = pi != null && pi.CanRead && pi.GetIndexParameters().Length == 0 ? pi.GetValue(obj) : bp != null ? ((BindableObject)obj).GetValue(bp) : null;
            var value = Build(c);
            if (value == null || value is string || value is BindingBase || value is DynamicResourceKey || ptype.IsInstanceOfType(value))
                SetMember(obj, prop, value, c);
            else if (current != null)
                Add(current, value, c);
            else
                throw Error(c, $"{type.Name}.{prop} cannot take a {value.GetType().Name}");
        }

        static void Add(object collection, object item, XElement el)
        {
            var add = collection.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(item));
            if (add != null)
                add.Invoke(collection, new[] { item });
            else
                throw Error(el, $"cannot add a {item.GetType().Name} to {collection.GetType().Name}");
        }

        static void AddResource(ResourceDictionary rd, XElement el, object value)
        {
            // An entry without x:Key is rejected here. Xamarin.Forms accepts a Style without a key
            // as an implicit style for its TargetType.
            var key = (string)el.Attribute(X + "Key");
            if (key != null)
                rd.Add(key, value);
            else
                throw Error(el, "a resource needs an x:Key");
        }

        void SetMember(object obj, string name, object value, XElement el)
        {
            var type = obj.GetType();
            var pi = ClrProperty(type, name);
            var bp = obj is BindableObject ? Bindable(type, name) : null;
            if (value is BindingBase && pi != null && typeof(BindingBase).IsAssignableFrom(pi.PropertyType))
            {
                pi.SetValue(obj, value);
                return;
            }
            if (bp != null)
            {
                SetBindable((BindableObject)obj, bp, value, el);
                return;
            }
            if (pi == null || !pi.CanWrite)
                throw Error(el, $"{type.Name} has no settable property {name}");
            var ptype = pi.PropertyType;
            if (obj is Setter setter && name == nameof(Setter.Value) && setter.Property != null)
                ptype = setter.Property.ReturnType;
            pi.SetValue(obj, value is string s ? ConvertString(s, ptype, el, obj) : value);
        }

        void SetBindable(BindableObject obj, BindableProperty bp, object value, XElement el)
        {
            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(bp.ReturnType))
                obj.SetBinding(bp, binding);
            else if (value is DynamicResourceKey dk)
                ((Element)obj).SetDynamicResource(bp, dk.Key);
            else
                obj.SetValue(bp, value is string s ? ConvertString(s, bp.ReturnType, el, obj) : value);
        }

        static BindableProperty Bindable(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.FieldType == typeof(BindableProperty))
                    return (BindableProperty)f.GetValue(null);
            }
            return null;
        }

        static PropertyInfo ClrProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                    return p;
            }
            return null;
        }

        static string ContentProperty(Type type) => type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

        // x:Reference: the page's names, or (inside a DataTemplate) the template's first.
        object Lookup(string name, XElement el)
        {
            for (var l = this; l != null; l = l.outer)
            {
                var o = l.scope.FindByName(name);
                if (o != null)
                    return o;
            }
            throw Error(el, $"x:Reference {name} names nothing");
        }

        // StaticResource: the dictionaries of the objects being built (innermost first), then the application's.
        object Resource(string key, XElement el)
        {
            for (var i = ancestors.Count - 1; i >= 0; i--)
            {
                var a = ancestors[i];
                var rd = a as ResourceDictionary ?? (a as Element)?.OwnResources;
                if (rd != null && rd.TryGetValue(key, out var v))
                    return v;
            }
            var app = Application.Current;
            if (app?.Resources != null && app.Resources.TryGetValue(key, out var av))
                return av;
            throw Error(el, $"StaticResource {key} not found");
        }

        static XamlParseException Error(XElement el, string message, Exception inner = null)
        {
            var li = (IXmlLineInfo)el;
            var file = el.Document?.Root?.Attribute(X + "Class")?.Value ?? "xaml";
            return new XamlParseException($"{file} ({li.LineNumber},{li.LinePosition}): {message}", inner);
        }

        sealed class DynamicResourceKey
        {
            public string Key;
        }

        sealed class ServiceProvider : IServiceProvider
        {
            /// <summary>
            /// Only IServiceProvider itself is returned here, so a markup extension that asks for
            /// IProvideValueTarget, IXamlTypeResolver or IRootObjectProvider gets null.
            /// Xamarin.Forms supplies those services.
            /// </summary>
            public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
        }
    }
}

// Stand-in for Xamarin.Forms.Xaml: XAML types, markup extensions and the conversions of attribute strings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    sealed partial class XamlLoader
    {
        const string ToolkitNs = "http://xamarin.com/schemas/2020/toolkit";
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static bool IsX(XNamespace ns) => ns == X || ns.NamespaceName == "http://schemas.microsoft.com/winfx/2006/xaml";

        Type ResolveType(XName name, XElement el, string typeArguments = null)
        {
            var args = typeArguments == null ? Type.EmptyTypes : typeArguments.Split(',').Select(a => TypeByName(a.Trim(), el)).ToArray();
            var t = FindType(name.NamespaceName, args.Length == 0 ? name.LocalName : name.LocalName + "`" + args.Length)
                ?? throw Error(el, $"type {name.LocalName} not found in xmlns {name.NamespaceName}");
            return args.Length == 0 ? t : t.MakeGenericType(args);
        }

        // "Label", "views:Foo", "x:String"
        Type TypeByName(string s, XElement el)
        {
            var colon = s.IndexOf(':');
            var ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(s.Substring(0, colon)) ?? throw Error(el, $"xmlns prefix of {s} is not declared");
            return ResolveType(ns + s.Substring(colon + 1), el);
        }

        // Default xmlns -> Xamarin.Forms; toolkit xmlns -> Xamarin.CommunityToolkit.*; clr-namespace:NS[;assembly=A] -> NS in any
        // loaded assembly (the assembly named may be another one here); x: -> System.
        Type FindType(string ns, string name)
        {
            var key = ns + "|" + name;
            lock (types)
                if (types.TryGetValue(key, out var known))
                    return known;
            Type t = null;
            if (IsX(ns))
                t = typeof(object).Assembly.GetType("System." + name);
            else if (ns == FormsNs)
                t = Search(n => n == "Xamarin.Forms", name);
            else if (ns == ToolkitNs)
                t = Search(n => n != null && n.StartsWith("Xamarin.CommunityToolkit", StringComparison.Ordinal), name);
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                // The assembly= part is dropped, so the namespace is looked up in the loading
                // assembly, this stub's assembly, their references and every loaded assembly.
                // Xamarin.Forms looks only in the named assembly, or in the current one when none
                // is named.
                var clr = ns.Substring("clr-namespace:".Length).Split(';')[0].Trim();
                t = Search(n => n == clr, name);
            }
            if (t != null)
                lock (types)
                    types[key] = t;
            return t;
        }

        Type Search(Func<string, bool> ns, string name)
        {
            foreach (var a in Assemblies())
            {
                Type[] all;
                try { all = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                var t = all.FirstOrDefault(x => x.Name == name && !x.IsNested && ns(x.Namespace));
                if (t != null)
                    return t;
            }
            return null;
        }

        IEnumerable<Assembly> Assemblies()
        {
            yield return assembly;
            yield return typeof(XamlLoader).Assembly;
            foreach (var r in assembly.GetReferencedAssemblies())
            {
                Assembly a = null;
                try { a = Assembly.Load(r); }
                catch (Exception) { }
                if (a != null)
                    yield return a;
            }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                yield return a;
        }

        object ParseValue(string text, XElement el)
        {
            if (!text.StartsWith("{", StringComparison.Ordinal))
                return text;
            var i = 0;
            return Markup(text, ref i, el);
        }

        // {Name positional, Key=value, Key={Nested ...}, Key='quoted, text'}
        object Markup(string s, ref int i, XElement el)
        {
            i++;
            var start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != ',' && s[i] != '}')
                i++;
            var name = s.Substring(start, i - start);
            var positional = new List<object>();
            var named = new List<KeyValuePair<string, object>>();
            while (true)
            {
                while (i < s.Length && char.IsWhiteSpace(s[i]))
                    i++;
                if (i >= s.Length)
                    throw Error(el, $"markup extension not closed: {s}");
                if (s[i] == '}') { i++; break; }
                if (s[i] == ',') { i++; continue; }
                string key = null;
                var j = i;
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '.' || s[j] == ':'))
                    j++;
                var k = j;
                while (k < s.Length && char.IsWhiteSpace(s[k]))
                    k++;
                if (j > i && k < s.Length && s[k] == '=')
                {
                    key = s.Substring(i, j - i);
                    i = k + 1;
                    while (i < s.Length && char.IsWhiteSpace(s[i]))
                        i++;
                }
                object value;
                if (i < s.Length && s[i] == '{')
                    value = Markup(s, ref i, el);
                else
                {
                    var sb = new StringBuilder();
                    var quote = i < s.Length && (s[i] == '\'' || s[i] == '"') ? s[i++] : '\0';
                    while (i < s.Length && (quote != '\0' ? s[i] != quote : s[i] != ',' && s[i] != '}'))
                    {
                        if (s[i] == '\\' && i + 1 < s.Length)
                            i++;
                        sb.Append(s[i++]);
                    }
                    if (quote != '\0')
                        i++;
                    value = quote != '\0' ? sb.ToString() : sb.ToString().Trim();
                }
                if (key == null)
                    positional.Add(value);
                else
                    named.Add(new KeyValuePair<string, object>(key, value));
            }
            return Provide(name, positional, named, el);
        }

        object Provide(string name, List<object> positional, List<KeyValuePair<string, object>> named, XElement el)
        {
            var colon = name.IndexOf(':');
            var ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(name.Substring(0, colon)) ?? throw Error(el, $"xmlns prefix of {name} is not declared");
            var local = name.Substring(colon + 1);
            var arg = (positional.Count > 0 ? positional[0] : named.Count > 0 ? named[0].Value : null) as string;
            if (IsX(ns))
            {
                switch (local)
                {
                    // Among the x: extensions only x:Reference is handled here, so x:Static,
                    // x:Type and x:Null fail in this stub. Xamarin.Forms provides all of them.
                    case "Reference": return Lookup(arg, el);
                }
            }
            if (ns.NamespaceName == FormsNs && local == "StaticResource")
                return Resource(arg, el);
            if (ns.NamespaceName == FormsNs && local == "DynamicResource")
                return new DynamicResourceKey { Key = arg };
            var type = FindType(ns.NamespaceName, local + "Extension") ?? ResolveType(ns + local, el);
            var obj = Activator.CreateInstance(type);
            if (positional.Count > 0)
                SetMember(obj, obj is Binding ? nameof(Binding.Path) : ContentProperty(type) ?? throw Error(el, $"{type.Name} takes no positional value"), positional[0], el);
            foreach (var kv in named)
                SetMember(obj, kv.Key, kv.Value, el);
            // {Binding Source={xct:Translate Key}}: bind to what the inner binding reads.
            if (obj is Binding b && b.Source is Binding inner && inner.Source != null)
            {
                b.Path = b.Path == Binding.SelfPath ? inner.Path : inner.Path + "." + b.Path;
                b.Source = inner.Source;
            }
            return obj is IMarkupExtension me ? me.ProvideValue(new ServiceProvider()) : obj;
        }

        // Setter Property="IsVisible": the property of the enclosing trigger's or style's TargetType (or Owner.Name).
        BindableProperty SetterProperty(string name, XElement el)
        {
            var dot = name.LastIndexOf('.');
            Type owner = dot > 0 ? TypeByName(name.Substring(0, dot), el) : null;
            for (var i = ancestors.Count - 1; i >= 0 && owner == null; i--)
                owner = ClrProperty(ancestors[i].GetType(), "TargetType")?.GetValue(ancestors[i]) as Type;
            if (owner == null)
                throw Error(el, $"no TargetType to find {name} on");
            return Bindable(owner, name.Substring(dot + 1)) ?? throw Error(el, $"{owner.Name} has no bindable property {name}");
        }

        object ConvertString(string s, Type type, XElement el, object target)
        {
            // Strings are converted here through this fixed list of types. Xamarin.Forms uses the
            // TypeConverter attributes on the property and on its type.
            if (type == typeof(string) || type == typeof(object))
                return s;
            var u = Nullable.GetUnderlyingType(type) ?? type;
            var t = s.Trim();
            try
            {
                if (u == typeof(bool))
                    return bool.Parse(t);
                if (u.IsEnum)
                    return Enum.Parse(u, t, true);
                if (u == typeof(double) && !double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && Enum.TryParse<NamedSize>(t, out var size))
                    return Device.GetNamedSize(size, target?.GetType() ?? typeof(Label));
                if (u.IsPrimitive || u == typeof(decimal))
                    return Convert.ChangeType(t, u, CultureInfo.InvariantCulture);
                if (u == typeof(Type))
                    return TypeByName(t, el);
                if (u == typeof(BindableProperty))
                    return SetterProperty(t, el);
                if (u == typeof(Thickness))
                    return Thickness.Parse(t);
                if (u == typeof(GridLength))
                    return GridLength.Parse(t);
                if (u == typeof(Color))
                    return Color.FromName(t);
                // named values: Color.White, LayoutOptions.CenterAndExpand, Keyboard.Numeric, Easing.SinOut ...
                var f = u.GetField(t, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (f != null && u.IsAssignableFrom(f.FieldType))
                    return f.GetValue(null);
                var p = u.GetProperty(t, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (p != null && u.IsAssignableFrom(p.PropertyType))
                    return p.GetValue(null);
                var op = u.GetMethod("op_Implicit", new[] { typeof(string) });
                if (op != null && op.ReturnType == u)
                    return op.Invoke(null, new object[] { t });
            }
            catch (Exception e) when (!(e is XamlParseException))
            {
                throw Error(el, $"cannot convert \"{s}\" to {u.Name}", e);
            }
            throw Error(el, $"cannot convert \"{s}\" to {u.Name}");
        }
    }
}

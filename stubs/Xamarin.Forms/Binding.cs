// Stand-in for Xamarin.Forms: bindings, converters and the expression that keeps a target in step with its source.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Has only Mode, without the StringFormat, FallbackValue and TargetNullValue of Xamarin.Forms'
    /// BindingBase, so an unresolved path always yields the property's default value here.
    /// </summary>
    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; Source = source;
        }
        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object Source { get; set; }
    }

    // One applied binding: target property <- path of the source.
    internal sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        public readonly BindingBase Binding;
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler h)> subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object leafOwner; string leafName; bool resolved; bool updating;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            this.target = target; this.property = property; Binding = binding;
        }

        public BindingMode Mode => Binding.Mode == BindingMode.Default ? property.DefaultBindingMode : Binding.Mode;

        object SourceObject()
        {
            var b = (Binding)Binding;
            if (b.Source != null) return b.Source;
            return property == BindableObject.BindingContextProperty ? target.InheritedContext : target.BindingContext;
        }

        static List<string> Parts(string path)
        {
            var list = new List<string>();
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".") return list;
            foreach (var raw in path.Trim().Split('.'))
            {
                var p = raw.Trim();
                if (p.Length == 0) continue;
                int i = p.IndexOf('[');
                if (i > 0) { list.Add(p.Substring(0, i)); list.Add(p.Substring(i)); }
                else list.Add(p);
            }
            return list;
        }

        public void Apply()
        {
            Unsubscribe();
            var b = (Binding)Binding;
            object cur = SourceObject();
            var parts = Parts(b.Path);
            resolved = cur != null;
            leafOwner = null; leafName = null;
            for (int i = 0; i < parts.Count && cur != null; i++)
            {
                var name = parts[i];
                Subscribe(cur, name);
                leafOwner = cur; leafName = name;
                if (!TryGet(cur, name, out cur)) { resolved = false; cur = null; break; }
                if (cur == null && i < parts.Count - 1) resolved = false;
            }
            object value;
            if (!resolved) value = property.DefaultValue;
            else
            {
                value = cur;
                // The converter always gets a null parameter, since this stub's Binding has no
                // ConverterParameter, unlike Xamarin.Forms.
                if (b.Converter != null) value = b.Converter.Convert(value, property.ReturnType, null, CultureInfo.CurrentUICulture);
            }
            updating = true;
            try { target.SetValueFromBinding(property, value); }
            finally { updating = false; }
        }

        public void PushBack()
        {
            if (updating || leafOwner == null || leafName == null) return;
            var m = Mode;
            if (m != BindingMode.TwoWay) return;
            var b = (Binding)Binding;
            var value = target.GetValue(property);
            var pi = FindProperty(leafOwner.GetType(), leafName);
            if (pi == null || !pi.CanWrite) return;
            if (b.Converter != null) value = b.Converter.ConvertBack(value, pi.PropertyType, null, CultureInfo.CurrentUICulture);
            updating = true;
            try
            {
                if (TryConvert(value, pi.PropertyType, out var v))
                {
                    if (leafName.StartsWith("[")) pi.SetValue(leafOwner, v, new object[] { IndexArg(leafName, pi) });
                    else pi.SetValue(leafOwner, v);
                }
            }
            finally { updating = false; }
        }

        public void Unapply() { Unsubscribe(); leafOwner = null; }

        void Subscribe(object obj, string name)
        {
            if (!(obj is INotifyPropertyChanged npc)) return;
            bool indexer = name.StartsWith("[");
            PropertyChangedEventHandler h = (s, e) =>
            {
                var n = e.PropertyName;
                if (string.IsNullOrEmpty(n) || n == name || (indexer && (n == "Item[]" || n == "Item" || n == "Item" + name)))
                {
                    if (updating) return;
                    Apply();
                }
            };
            npc.PropertyChanged += h;
            subs.Add((npc, h));
        }

        void Unsubscribe()
        {
            foreach (var (o, h) in subs) o.PropertyChanged -= h;
            subs.Clear();
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            // Picks the first public indexer with one parameter, whatever its name, whereas
            // Xamarin.Forms looks the indexer up by the type's default-member name.
            if (name.StartsWith("["))
            {
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.GetIndexParameters().Length == 1) return p;
                return null;
            }
            try { return t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance); }
            catch (AmbiguousMatchException)
            {
                for (var x = t; x != null; x = x.BaseType)
                {
                    var p = x.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (p != null) return p;
                }
                return null;
            }
        }

        static object IndexArg(string name, PropertyInfo pi)
        {
            var key = name.Substring(1, name.Length - 2).Trim();
            var pt = pi.GetIndexParameters()[0].ParameterType;
            return pt == typeof(string) ? key : Convert.ChangeType(key, pt, CultureInfo.InvariantCulture);
        }

        static bool TryGet(object obj, string name, out object value)
        {
            value = null;
            var pi = FindProperty(obj.GetType(), name);
            if (pi == null)
            {
                // Falls back to a public field, which Xamarin.Forms bindings do not read, since
                // only properties resolve there.
                var f = obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (f == null) return false;
                value = f.GetValue(obj);
                return true;
            }
            try
            {
                value = name.StartsWith("[") ? pi.GetValue(obj, new[] { IndexArg(name, pi) }) : pi.GetValue(obj);
                return true;
            }
            catch (TargetInvocationException) { return false; }
        }

        public static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (type == null || type == typeof(object)) return true;
            if (value == null) { result = type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null; return true; }
            if (type.IsInstanceOfType(value)) return true;
            if (type == typeof(string)) { result = value.ToString(); return true; }
            var u = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (u.IsEnum) { result = value is string s ? Enum.Parse(u, s) : Enum.ToObject(u, value); return true; }
                if (value is string str)
                {
                    if (u == typeof(Color)) { result = Color.FromName(str); return true; }
                    if (u == typeof(ImageSource)) { result = (ImageSource)str; return true; }
                    if (u == typeof(Brush)) { result = new SolidColorBrush(Color.FromName(str)); return true; }
                    if (u == typeof(Thickness)) { result = Thickness.Parse(str); return true; }
                    if (u == typeof(GridLength)) { result = GridLength.Parse(str); return true; }
                    if (u == typeof(Keyboard)) { result = Keyboard.FromName(str); return true; }
                    if (u == typeof(LayoutOptions) || u == typeof(Easing))
                    {
                        var f = u.GetField(str.Trim(), BindingFlags.Public | BindingFlags.Static);
                        if (f != null) { result = f.GetValue(null); return true; }
                    }
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(u)) { result = Convert.ChangeType(value, u, CultureInfo.InvariantCulture); return true; }
                var op = u.GetMethod("op_Implicit", new[] { value.GetType() });
                if (op != null && op.ReturnType == u) { result = op.Invoke(null, new[] { value }); return true; }
            }
            catch (Exception) { }
            result = null;
            return false;
        }

        public static object ConvertTo(object value, Type type, object fallback)
            => TryConvert(value, type, out var r) ? r : fallback;
    }
}

// Stand-in for Xamarin.Forms: value types and enums (Color, Thickness, LayoutOptions, GridLength, fonts, images ...).
using System;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    public readonly struct Color : IEquatable<Color>
    {
        readonly bool isDefault;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        Color(double r, double g, double b, double a, bool isDefault) { R = r; G = g; B = b; A = a; this.isDefault = isDefault; }
        public Color(double r, double g, double b, double a) : this(Clamp(r), Clamp(g), Clamp(b), Clamp(a), false) { }
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static Color Default => new Color(-1, -1, -1, -1, true);

        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255d, g / 255d, b / 255d, a / 255d);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        public static Color FromHex(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return Default;
            var h = hex.Trim().TrimStart('#');
            int c(int i) => int.Parse(h.Substring(i, 1) + h.Substring(i, 1), NumberStyles.HexNumber);
            int cc(int i) => int.Parse(h.Substring(i, 2), NumberStyles.HexNumber);
            switch (h.Length)
            {
                case 3: return FromRgb(c(0), c(1), c(2));
                case 4: return FromRgba(c(1), c(2), c(3), c(0));
                case 6: return FromRgb(cc(0), cc(2), cc(4));
                case 8: return FromRgba(cc(2), cc(4), cc(6), cc(0));
                default: return Default;
            }
        }

        // Named colour ("Red"), "#hex" or "Default"; an unknown name throws FormatException.
        public static Color FromName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return Default;
            name = name.Trim();
            if (name.StartsWith("#")) return FromHex(name);
            if (name.StartsWith("Color.", StringComparison.Ordinal)) name = name.Substring(6);
            var f = typeof(Color).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null && f.FieldType == typeof(Color)) return (Color)f.GetValue(null);
            var p = typeof(Color).GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p != null && p.PropertyType == typeof(Color)) return (Color)p.GetValue(null);
            throw new FormatException($"Cannot convert \"{name}\" into Xamarin.Forms.Color");
        }

        public string ToHex()
        {
            int b(double v) => (int)Math.Round(v * 255);
            return $"#{b(A):X2}{b(R):X2}{b(G):X2}{b(B):X2}";
        }

        public bool Equals(Color o) => isDefault == o.isDefault && (isDefault || (R == o.R && G == o.G && B == o.B && A == o.A));
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A, isDefault);
        public override string ToString() => isDefault ? "Default" : $"[Color: A={A}, R={R}, G={G}, B={B}]";

        /// <summary>
        /// Only these nine named colours exist in this stub, so FromName rejects most names, while
        /// Xamarin.Forms defines the full web colour list.
        /// </summary>
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color DarkRed = FromRgb(139, 0, 0);
        public static readonly Color Lime = FromRgb(0, 255, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Yellow = FromRgb(255, 255, 0);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
    }

    public abstract class Brush : BindableObject
    {
        public static Brush Transparent => new SolidColorBrush(Color.Transparent);
    }

    public class SolidColorBrush : Brush
    {
        /// <summary>
        /// The colour is discarded in this stub, whereas Xamarin.Forms keeps it in the brush's
        /// Color property.
        /// </summary>
        public SolidColorBrush(Color color) { }
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static Thickness Parse(string s)
        {
            var p = s.Split(',');
            double d(int i) => double.Parse(p[i].Trim(), CultureInfo.InvariantCulture);
            return p.Length switch { 1 => new Thickness(d(0)), 2 => new Thickness(d(0), d(1)), 4 => new Thickness(d(0), d(1), d(2), d(3)), _ => throw new FormatException("Cannot convert \"" + s + "\" into Thickness") };
        }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public override string ToString() => GridUnitType == GridUnitType.Auto ? "Auto" : GridUnitType == GridUnitType.Star ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
        public static GridLength Parse(string s)
        {
            s = s.Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            if (s.EndsWith("*")) return new GridLength(s.Length == 1 ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    public enum StackOrientation { Vertical, Horizontal }
    /// <summary>
    /// FontAttributes has no Italic here, unlike Xamarin.Forms.
    /// </summary>
    [Flags] public enum FontAttributes { None = 0, Bold = 1 }
    /// <summary>
    /// NamedSize and TextTransform lack members here, so their numeric values differ from
    /// Xamarin.Forms. There, Default and Micro precede Small, and Lowercase precedes Uppercase.
    /// </summary>
    public enum NamedSize { Small, Medium, Large }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap }
    public enum TextTransform { None, Default, Uppercase }
    public enum Aspect { AspectFit }
    public enum ListViewSelectionMode { None, Single }

    /// <summary>
    /// Only Default and Numeric exist in this stub, so FromName throws FormatException for names
    /// such as Email, Telephone or Url that Xamarin.Forms defines.
    /// </summary>
    public class Keyboard
    {
        readonly string name;
        Keyboard(string name) { this.name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public override string ToString() => name;
        public static Keyboard FromName(string name)
        {
            var p = typeof(Keyboard).GetProperty(name.Trim().Replace("Keyboard.", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return p != null ? (Keyboard)p.GetValue(null) : throw new FormatException($"Cannot convert \"{name}\" into Keyboard");
        }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static implicit operator ImageSource(string source)
            => source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var u) && u.Scheme.StartsWith("http") ? FromUri(u) : FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource));
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public override string ToString() => "File: " + File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource));
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public bool CachingEnabled { get; set; } = true;
        public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);
        public override string ToString() => "Uri: " + Uri;
    }
}

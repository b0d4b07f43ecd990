// Stand-in for Xamarin.Forms (4.x), written from the app's calls; not the original library.
// Value types and enums: Color, Thickness, GridLength, LayoutOptions, Keyboard, image and web sources.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public enum FontAttributes { None = 0, Bold = 1 }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { WordWrap, TailTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewCachingStrategy { RecycleElement = 1 }
    public enum TableIntent { Settings, Data }
    public enum TargetIdiom { Phone, Tablet }
    public enum Aspect { AspectFit }
    public enum LayoutAlignment { Start = 0, Center = 1, End = 2, Fill = 3 }
    public enum GridUnitType { Absolute, Star, Auto }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Color : IEquatable<Color>
    {
        readonly bool _isDefault;
        Color(bool isDefault) : this(-1, -1, -1, -1) { _isDefault = isDefault; }
        Color(double r, double g, double b, double a) { R = r; G = g; B = b; A = a; _isDefault = false; }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color Default => new Color(true);
        static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        /// <summary>
        /// Xamarin.Forms returns Color.Default for lengths other than 3, 4, 6 or 8 digits. This
        /// stub treats them differently: a string with fewer than six digits after the 3/4 doubling
        /// makes Substring throw, and a length of 7 or more than 8 reads the first six digits as
        /// RRGGBB.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            int H(int i) => int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber);
            return hex.Length == 8 ? FromRgba(H(2), H(4), H(6), H(0)) : FromRgb(H(0), H(2), H(4));
        }

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color DarkRed = FromRgb(139, 0, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);

        public bool Equals(Color other) => _isDefault == other._isDefault && R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A, _isDefault);
        /// <summary>
        /// This gives "Default" or #AARRGGBB. For example, Red gives #FFFF0000. Xamarin.Forms
        /// instead prints a bracketed list of A, R, G, B, hue, saturation and luminosity.
        /// </summary>
        public override string ToString() => _isDefault ? "Default" : $"#{(int)Math.Round(A * 255):X2}{(int)Math.Round(R * 255):X2}{(int)Math.Round(G * 255):X2}{(int)Math.Round(B * 255):X2}";
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
    }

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
        public override string ToString() => $"{Value}.{GridUnitType}";
    }

    public struct LayoutOptions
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
    }

    public class Keyboard
    {
        readonly string _name;
        Keyboard(string name) { _name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public override string ToString() => _name;
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public sealed class RowDefinitionCollection : System.Collections.Generic.List<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : System.Collections.Generic.List<ColumnDefinition> { }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static implicit operator ImageSource(string source)
            => Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? new UriImageSource { Uri = uri } : FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => "File: " + File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public override string ToString() => "Uri: " + Uri;
    }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }
    }
}

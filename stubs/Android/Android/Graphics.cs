// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours are real values; bitmaps and
// drawables keep their properties and never draw.
using System;
using System.Globalization;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        readonly int _argb;

        public Color(int argb) { _argb = argb; }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { _argb = (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF); }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        /// <summary>#RGB, #ARGB, #RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            // Beyond Android's #RRGGBB and #AARRGGBB, this also takes #RGB and #ARGB (each digit
            // doubled, so #F0A becomes FFFF00AA) and text without the '#'; colour names, which
            // Android accepts, throw here.
            var hex = colorString.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            if (hex.Length == 6)
                hex = "FF" + hex;
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
                throw new ArgumentException("Unknown color " + colorString);
            return new Color(unchecked((int)argb));
        }

        public static explicit operator int(Color color) => color._argb;
        public static bool operator ==(Color left, Color right) => left._argb == right._argb;
        public static bool operator !=(Color left, Color right) => left._argb != right._argb;
        public bool Equals(Color other) => other._argb == _argb;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => _argb;
        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public class Paint : Java.Lang.Object { }

    public sealed class PorterDuff : Java.Lang.Object
    {
        public enum Mode { SrcIn = 5, Multiply = 13 }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { Color = color; Mode = mode; }
        public Color Color { get; }
        public PorterDuff.Mode Mode { get; }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }

    public sealed class Typeface : Java.Lang.Object
    {
        Typeface(string familyName, TypefaceStyle style) { FamilyName = familyName; Style = style; }

        public string FamilyName { get; }
        public TypefaceStyle Style { get; }

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }

        public void Recycle() => IsRecycled = true;

        /// <summary>
        /// Keeps no pixels: the result is a new blank bitmap of the asked size, whatever src holds
        /// and whatever filter says.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);
    }

    /// <summary>Images aren't decoded: every bitmap is 1 by 1.</summary>
    public static class BitmapFactory
    {
        /// <summary>
        /// Ignores res, id and InSampleSize: any id gives a 1 by 1 bitmap and bounds of 1 by 1,
        /// where Android decodes the resource at its real size.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id, Options opts)
        {
            if (opts != null)
                opts.OutWidth = opts.OutHeight = 1;
            return opts?.InJustDecodeBounds == true ? null : new Bitmap(1, 1);
        }

        public static Bitmap DecodeStream(Stream stream) => stream == null ? null : new Bitmap(1, 1);

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Drawable Mutate() => this;

        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
    }

    /// <summary>Keeps the drawable for each state set, in the order added (the first match wins).</summary>
    public class StateListDrawable : Drawable
    {
        public System.Collections.Generic.List<(int[] StateSet, Drawable Drawable)> States { get; } = new System.Collections.Generic.List<(int[], Drawable)>();

        public void AddState(int[] stateSet, Drawable drawable) => States.Add((stateSet, drawable));
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public Android.Views.GravityFlags Gravity { get; set; }
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public void SetColor(int argb) => Color = argb;
    }

    public class LayerDrawable : Drawable
    {
        readonly Drawable[] _layers;
        readonly int[] _ids;

        public LayerDrawable(Drawable[] layers)
        {
            _layers = layers;
            _ids = new int[layers.Length];
        }

        public int NumberOfLayers => _layers.Length;
        public Drawable GetDrawable(int index) => _layers[index];
        public void SetId(int index, int id) => _ids[index] = id;
        /// <summary>
        /// Layers given no id hold 0 here, not View.NO_ID as in Android, so looking up 0 finds the
        /// first of them.
        /// </summary>
        public Drawable FindDrawableByLayerId(int id) => Array.IndexOf(_ids, id) is var i && i >= 0 ? _layers[i] : null;
    }
}

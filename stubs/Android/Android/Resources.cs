// Stand-in for Android's resource system (Android.Content.Res, Android.Util): ids come from the app's
// designer class AppCoreUI.DroidResources.Resource (found by reflection), values and layouts from the
// app's Resources/ folder copied beside the program (Resources/values/*.xml, layout/, menu/, drawable/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>Reads the app's designer ids and resource files.</summary>
    internal static class ResourceStore
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        const string DesignerName = "AppCoreUI.DroidResources.Resource";
        static readonly object Gate = new object();
        static Dictionary<string, Dictionary<string, int>> _ids;      // kind (Layout, Id, ...) -> name -> id
        static Dictionary<string, Dictionary<int, string>> _names;    // kind -> id -> name
        static Dictionary<string, string> _values;                    // "string/name" -> raw value
        static readonly Dictionary<string, int> SyntheticIds = new Dictionary<string, int>();

        internal static string Root => System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        static Type FindDesigner()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                var type = assembly.GetType(DesignerName, false);
                if (type != null)
                    return type;
            }
            foreach (var assembly in assemblies.Where(a => !a.IsDynamic && a != typeof(ResourceStore).Assembly))
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var type = types.FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null && t.GetNestedType("Id") != null
                                                     && t.Namespace != null && t.Namespace.EndsWith("DroidResources", StringComparison.Ordinal));
                if (type != null)
                    return type;
            }
            return null;
        }

        static void EnsureIds()
        {
            lock (Gate)
            {
                if (_ids != null)
                    return;
                var designer = FindDesigner();
                if (designer == null)
                    return; // tried again on the next lookup, once the app's assembly is loaded
                var ids = new Dictionary<string, Dictionary<string, int>>();
                var names = new Dictionary<string, Dictionary<int, string>>();
                foreach (var nested in designer.GetNestedTypes())
                {
                    var byName = new Dictionary<string, int>();
                    var byId = new Dictionary<int, string>();
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var value = (int)field.GetValue(null);
                        byName[field.Name] = value;
                        byId.TryAdd(value, field.Name);
                    }
                    ids[nested.Name] = byName;
                    names[nested.Name] = byId;
                }
                _names = names;
                _ids = ids;
            }
        }

        static string KindOf(string kind)
        {
            EnsureIds();
            if (_ids == null || _ids.ContainsKey(kind))
                return kind;
            var lower = kind.ToLowerInvariant();
            // A kind not found as written matches a designer class by name ignoring case, or else
            // by prefix, so "string" finds String and "attr" finds a class named Attribute; with
            // no designer loaded the kind is kept as given.
            return _ids.Keys.FirstOrDefault(k => k.ToLowerInvariant() == lower || k.ToLowerInvariant().StartsWith(lower, StringComparison.Ordinal)) ?? kind;
        }

        /// <summary>The id of a named resource, or 0.</summary>
        internal static int IdOf(string kind, string name)
        {
            kind = KindOf(kind);
            return _ids != null && _ids.TryGetValue(kind, out var map) && map.TryGetValue(name, out var id) ? id : 0;
        }

        internal static string NameOf(string kind, int id)
        {
            kind = KindOf(kind);
            return _names != null && _names.TryGetValue(kind, out var map) && map.TryGetValue(id, out var name) ? name : null;
        }

        /// <summary>"@+id/x", "@id/x" or "@android:id/x" to an id; names the designer lacks get a stable made-up id.</summary>
        internal static int ParseId(string value)
        {
            if (string.IsNullOrEmpty(value))
                return 0;
            var name = value.Substring(value.IndexOf('/') + 1);
            if (value.StartsWith("@android:", StringComparison.Ordinal))
                return name == "content" ? Resource.Id.Content : Synthetic("android:" + name);
            var id = IdOf("Id", name);
            return id != 0 ? id : Synthetic(name);
        }

        static int Synthetic(string name)
        {
            lock (SyntheticIds)
            {
                if (!SyntheticIds.TryGetValue(name, out var id))
                    SyntheticIds[name] = id = 0x7F7F0000 + SyntheticIds.Count;
                return id;
            }
        }

        internal static string NameOrNumber(string kind, int id) => NameOf(kind, id) ?? ("0x" + id.ToString("X8"));

        /// <summary>Resources/&lt;folder&gt;/&lt;name&gt;.xml, matched without regard to case; null when absent.</summary>
        internal static string FileFor(string folder, string name)
        {
            if (name == null)
                return null;
            var dir = System.IO.Path.Combine(Root, folder);
            var path = System.IO.Path.Combine(dir, name + ".xml");
            if (File.Exists(path))
                return path;
            return Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(System.IO.Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                : null;
        }

        internal static XElement Load(string folder, string kind, int id)
        {
            var path = FileFor(folder, NameOf(kind, id));
            if (path == null)
                throw new Resources.NotFoundException($"Resource ID {NameOrNumber(kind, id)}: no file Resources/{folder}/{NameOf(kind, id) ?? "?"}.xml");
            return XDocument.Load(path).Root;
        }

        static Dictionary<string, string> Values
        {
            get
            {
                lock (Gate)
                {
                    if (_values != null)
                        return _values;
                    var values = new Dictionary<string, string>();
                    var dir = System.IO.Path.Combine(Root, "values");
                    if (Directory.Exists(dir))
                    {
                        foreach (var file in Directory.GetFiles(dir, "*.xml"))
                        {
                            foreach (var element in XDocument.Load(file).Root.Elements())
                            {
                                var name = (string)element.Attribute("name");
                                if (name != null)
                                    values[element.Name.LocalName + "/" + name] = element.Value;
                            }
                        }
                    }
                    return _values = values;
                }
            }
        }

        /// <summary>An item of a style in Resources/values (&lt;style name&gt;&lt;item name&gt;), or null.</summary>
        internal static string ThemeItem(string style, string item)
        {
            var dir = System.IO.Path.Combine(Root, "values");
            if (style == null || item == null || !Directory.Exists(dir))
                return null;
            return Directory.GetFiles(dir, "*.xml")
                .SelectMany(file => XDocument.Load(file).Root.Elements("style"))
                .Where(e => (string)e.Attribute("name") == style)
                .SelectMany(e => e.Elements("item"))
                .FirstOrDefault(e => (string)e.Attribute("name") == item)?.Value.Trim();
        }

        /// <summary>A value by type and name ("string", "AppName"), following @type/name references.</summary>
        internal static string Value(string type, string name)
        {
            // References are followed at most eight steps: string/a = "@string/b" with string/b =
            // "Hi" gives "Hi" on the second pass, while a cycle gives null after eight.
            for (var depth = 0; depth < 8 && Values.TryGetValue(type + "/" + name, out var value); depth++)
            {
                if (!value.StartsWith("@", StringComparison.Ordinal) || !value.Contains('/'))
                    return type == "string" ? Unescape(value) : value.Trim();
                type = value.Substring(1, value.IndexOf('/') - 1);
                name = value.Substring(value.IndexOf('/') + 1);
            }
            return null;
        }

        static string Unescape(string value) => value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");

        /// <summary>An attribute's text: a literal, or a @string/ reference read from the values.</summary>
        internal static string Text(string value)
        {
            if (value == null || !value.StartsWith("@string/", StringComparison.Ordinal))
                return value;
            var name = value.Substring("@string/".Length);
            return Value("string", name) ?? throw new Resources.NotFoundException("String resource " + name + " has no value");
        }

        internal static Color ParseColor(string value)
        {
            if (value.StartsWith("@color/", StringComparison.Ordinal))
                value = Value("color", value.Substring("@color/".Length)) ?? "#00000000";
            return value.StartsWith("#", StringComparison.Ordinal) ? Color.ParseColor(value) : Color.Transparent;
        }

        /// <summary>A drawable from Resources/drawable/&lt;name&gt;.xml (layer lists, shapes); images the app
        /// doesn't ship give a plain drawable.</summary>
        internal static Drawable Drawable(Resources resources, string name)
        {
            var path = FileFor("drawable", name);
            // A drawable with no XML file, such as an image, becomes a BitmapDrawable whose Bitmap
            // is null, where Android would decode the image.
            return path == null ? new BitmapDrawable(resources, null) : Drawable(resources, XDocument.Load(path).Root);
        }

        static Drawable Drawable(Resources resources, XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "layer-list":
                    var items = element.Elements().Where(e => e.Name.LocalName == "item").ToList();
                    var layers = new LayerDrawable(items.Select(item => ItemDrawable(resources, item)).ToArray());
                    for (var i = 0; i < items.Count; i++)
                        layers.SetId(i, ParseId((string)items[i].Attribute(AndroidNs + "id")));
                    return layers;
                case "shape":
                    var shape = new GradientDrawable();
                    var solid = element.Elements().FirstOrDefault(e => e.Name.LocalName == "solid");
                    if (solid?.Attribute(AndroidNs + "color") is XAttribute color)
                        shape.SetColor(ParseColor(color.Value).ToArgb());
                    return shape;
                case "color":
                    return new ColorDrawable(ParseColor((string)element.Attribute(AndroidNs + "color") ?? "#00000000"));
                default:
                    return new BitmapDrawable(resources, null);
            }
        }

        static Drawable ItemDrawable(Resources resources, XElement item)
        {
            var reference = (string)item.Attribute(AndroidNs + "drawable");
            if (reference != null)
                return reference.StartsWith("@drawable/", StringComparison.Ordinal) ? Drawable(resources, reference.Substring("@drawable/".Length)) : new ColorDrawable(ParseColor(reference));
            var child = item.Elements().FirstOrDefault();
            return child == null ? new BitmapDrawable(resources, null) : Drawable(resources, child);
        }
    }

    public class Resources : Java.Lang.Object
    {
        internal Resources() { }

        /// <summary>
        /// Unlike Android, where the system resources hold only the platform's own, this instance
        /// reads the same app files as any other.
        /// </summary>
        public static Resources System { get; } = new Resources();

        public Configuration Configuration { get; } = new Configuration();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public string GetString(int id)
        {
            var name = ResourceStore.NameOf("String", id) ?? throw new NotFoundException("String resource ID " + ResourceStore.NameOrNumber("String", id));
            return ResourceStore.Value("string", name) ?? throw new NotFoundException("String resource " + name + " has no value in Resources/values");
        }

        public Color GetColor(int id)
        {
            var name = ResourceStore.NameOf("Color", id) ?? throw new NotFoundException("Color resource ID " + ResourceStore.NameOrNumber("Color", id));
            var value = ResourceStore.Value("color", name) ?? throw new NotFoundException("Color resource " + name + " has no value in Resources/values");
            return Color.ParseColor(value);
        }

        public Drawable GetDrawable(int id)
        {
            var name = ResourceStore.NameOf("Drawable", id) ?? throw new NotFoundException("Drawable resource ID " + ResourceStore.NameOrNumber("Drawable", id));
            return ResourceStore.Drawable(this, name);
        }

        /// <summary>
        /// defPackage is ignored and name is looked up as given, so a qualified
        /// "package:type/name", which Android resolves, gives 0 here.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceStore.IdOf(defType, name);

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public class Theme : Java.Lang.Object
        {
            internal int ResId { get; set; }

            /// <summary>Resolves a colour attribute from the theme's style items in Resources/values
            /// (the theme set by SetTheme); other attributes don't resolve.</summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                // Only colours come back: the item's text is parsed into Data as a colour,
                // ResourceId stays unset and resolveRefs is ignored; an item that is neither a #
                // colour nor a @color/ reference gives Transparent.
                var value = ResourceStore.ThemeItem(ResourceStore.NameOf("Style", ResId), ResourceStore.NameOf("Attribute", resid));
                if (value == null)
                    return false;
                outValue.Data = (int)ResourceStore.ParseColor(value);
                return true;
            }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public float FontScale { get; set; } = 1f;
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            // Keeps only the last colour as the default and drops the state sets; Android takes
            // the colour of an empty state set, or else the first colour.
            DefaultColor = colors.Length > 0 ? colors[colors.Length - 1] : 0;
        }

        public int DefaultColor { get; }
    }

    /// <summary>The app's assets, read from Assets/ beside the program.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }

        public Stream Open(string fileName) => File.OpenRead(global::System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string attribute);
        int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);
    }

    /// <summary>The attributes of one element of a layout file, kept as written.</summary>
    internal sealed class XmlAttributeSet : IAttributeSet
    {
        readonly List<XAttribute> _attributes;

        internal XmlAttributeSet(XElement element)
        {
            _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
        }

        public int AttributeCount => _attributes.Count;
        public string GetAttributeName(int index) => _attributes[index].Name.LocalName;
        public string GetAttributeValue(int index) => _attributes[index].Value;

        public string GetAttributeValue(string namespaceUri, string attribute) =>
            _attributes.FirstOrDefault(a => a.Name.LocalName == attribute && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;

        public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue)
        {
            var value = GetAttributeValue(namespaceUri, attribute);
            if (value == null || !value.StartsWith("@", StringComparison.Ordinal) || !value.Contains('/'))
                return defaultValue;
            var type = value.Substring(1, value.IndexOf('/') - 1).TrimStart('+');
            var id = type == "id" ? Content.Res.ResourceStore.ParseId(value) : Content.Res.ResourceStore.IdOf(type, value.Substring(value.IndexOf('/') + 1));
            return id != 0 ? id : defaultValue;
        }

        /// <summary>An android: attribute.</summary>
        internal string Android(string name) => GetAttributeValue(Content.Res.ResourceStore.AndroidNs.NamespaceName, name);
    }

    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }
        public int ResourceId { get; set; }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed metrics of a 1080 by 1920 screen at density 2.625, whatever the host; Android
        /// reports the device's own.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.625f;
    }

    public class Property : Java.Lang.Object
    {
        public Property(string name) { Name = name; }
        public string Name { get; }
    }
}

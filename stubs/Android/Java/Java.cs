// Stand-in for the Java interop types of Xamarin.Android (Java.Lang, Java.IO): the base class of every
// Android object, the boxed primitives with their conversions, and java.io.File. No JVM behind it.
using System;

namespace Java.Lang
{
    public interface ICharSequence
    {
        string ToString();
    }

    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }

        public IntPtr Handle { get; }
        public Class Class => Class.FromType(GetType());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty here; Xamarin.Android's Dispose releases the JNI reference behind the object.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(double value) => new Double(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static explicit operator int(Object value) => value is Number n ? n.IntValue() : Convert.ToInt32(value?.ToString());
        public static explicit operator long(Object value) => value is Number n ? n.LongValue() : Convert.ToInt64(value?.ToString());
        public static explicit operator float(Object value) => value is Number n ? n.FloatValue() : Convert.ToSingle(value?.ToString());
        public static explicit operator double(Object value) => value is Number n ? n.DoubleValue() : Convert.ToDouble(value?.ToString());
        public static explicit operator bool(Object value) => value is Boolean b ? b.BooleanValue() : Convert.ToBoolean(value?.ToString());
        public static explicit operator string(Object value) => value?.ToString();
    }

    /// <summary>Java class names: the namespace in lower case and the type name (android.widget.Button).</summary>
    public sealed class Class : Object
    {
        Class(string name) { Name = name; }
        public string Name { get; }
        public static Class FromType(Type type) => new Class((type.Namespace ?? "").ToLowerInvariant() + "." + type.Name);
        public override string ToString() => "class " + Name;
    }

    public sealed class String : Object, ICharSequence, Java.IO.ISerializable
    {
        readonly string _value;
        public String(string value) { _value = value ?? ""; }
        public override string ToString() => _value;
        public override bool Equals(object obj) => obj is String s && s._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }

    public abstract class Number : Object, Java.IO.ISerializable
    {
        protected abstract IConvertible Value { get; }
        public int IntValue() => Value.ToInt32(null);
        public long LongValue() => Value.ToInt64(null);
        public float FloatValue() => Value.ToSingle(null);
        public double DoubleValue() => Value.ToDouble(null);
        /// <summary>
        /// Uses .NET formatting, so a Float or Double of 1 gives "1" where Java gives "1.0".
        /// </summary>
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Number n && n.GetType() == GetType() && Equals(n.Value, Value);
        public override int GetHashCode() => Value.GetHashCode();
    }

    public sealed class Integer : Number
    {
        readonly int _value;
        public Integer(int value) { _value = value; }
        protected override IConvertible Value => _value;
    }

    public sealed class Long : Number
    {
        readonly long _value;
        public Long(long value) { _value = value; }
        protected override IConvertible Value => _value;
    }

    public sealed class Float : Number
    {
        readonly float _value;
        public Float(float value) { _value = value; }
        protected override IConvertible Value => _value;
    }

    public sealed class Double : Number
    {
        readonly double _value;
        public Double(double value) { _value = value; }
        protected override IConvertible Value => _value;
    }

    public sealed class Boolean : Object, Java.IO.ISerializable
    {
        readonly bool _value;
        public Boolean(bool value) { _value = value; }
        public bool BooleanValue() => _value;
        public override string ToString() => _value ? "true" : "false";
        public override bool Equals(object obj) => obj is Boolean b && b._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }
}

namespace Java.IO
{
    public interface ISerializable { }

    /// <summary>java.io.File over the host's file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent?.Path ?? "", child); }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        /// <summary>
        /// Removes only files; Java's File.delete also removes an empty directory.
        /// </summary>
        public bool Delete()
        {
            if (!System.IO.File.Exists(Path))
                return false;
            System.IO.File.Delete(Path);
            return true;
        }

        public override string ToString() => Path;
    }
}

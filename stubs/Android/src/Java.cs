// Stand-in for the Java.* bindings of Mono.Android that 003_quadaRaDroid calls: Java.Lang (Object,
// String, Class, exceptions, JavaSystem), Java.Lang.Reflect.Method, Java.Util (Locale, UUID),
// Java.Nio.ByteBuffer, Java.IO (File, FileDescriptor, exceptions) and Java.Interop.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace Java.Lang
{
    /// <summary>
    /// Base of every bound Java type; disposing releases what the object holds.
    /// </summary>
    public class Object : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty in this stub, so Dispose only sets IsDisposed; the Mono.Android base releases the
        /// Java peer handle when it is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public sealed class String : Object
    {
        readonly string _value;

        public String(string value) { _value = value; }

        public override string ToString() => _value;
    }

    /// <summary>
    /// Class.forName over the bound types of this assembly: "android.app.ActivityThread" is the
    /// type Android.App.ActivityThread, its methods found by their Java names.
    /// </summary>
    public sealed class Class : Object
    {
        readonly Type _type;

        Class(Type type) { _type = type; }

        public static Class ForName(string className)
        {
            var parts = className.Split('.');
            var dotnetName = string.Join(".", parts.Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)));
            var type = typeof(Class).Assembly.GetType(dotnetName);
            if (type == null)
                throw new ClassNotFoundException(className);
            return new Class(type);
        }

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var count = parameterTypes?.Length ?? 0;
            // Matches the name ignoring case and only by parameter count, not parameter types,
            // unlike Java's getMethod, which needs the exact name and the types.
            var method = _type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
                .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == count);
            if (method == null)
                throw new NoSuchMethodException(name);
            return new Reflect.Method(method);
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string message) : base(message) { }
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message) { }
    }

    public static class JavaSystem
    {
        public static void Exit(int status) => Environment.Exit(status);

        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        readonly MethodInfo _method;

        internal Method(MethodInfo method) { _method = method; }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            try
            {
                return (Java.Lang.Object)_method.Invoke(_method.IsStatic ? null : obj, args);
            }
            catch (TargetInvocationException e)
            {
                throw new InvocationTargetException(e.InnerException);
            }
        }
    }

    public class InvocationTargetException : Java.Lang.Exception
    {
        public InvocationTargetException(System.Exception inner) : base(inner?.Message, inner) { }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly CultureInfo _culture;

        Locale(CultureInfo culture) { _culture = culture; }

        /// <summary>
        /// The device language follows the process culture (LANG); the invariant culture is English.
        /// </summary>
        public static Locale Default => new Locale(CultureInfo.CurrentUICulture);

        public string Language => _culture.TwoLetterISOLanguageName == "iv" ? "en" : _culture.TwoLetterISOLanguageName;
    }

    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value) { _value = value; }

        /// <summary>
        /// Guid.Parse throws FormatException on a malformed string, where Java throws
        /// IllegalArgumentException, and it also accepts forms such as braces that Java rejects.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        /// <summary>
        /// A type 3 (name based, MD5) UUID of the given bytes.
        /// </summary>
        public static UUID NameUUIDFromBytes(byte[] name)
        {
            var hash = MD5.HashData(name);
            hash[6] = (byte)((hash[6] & 0x0f) | 0x30);
            hash[8] = (byte)((hash[8] & 0x3f) | 0x80);
            var hex = string.Concat(hash.Select(b => b.ToString("x2")));
            return FromString($"{hex.Substring(0, 8)}-{hex.Substring(8, 4)}-{hex.Substring(12, 4)}-{hex.Substring(16, 4)}-{hex.Substring(20)}");
        }

        public override bool Equals(object obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString("D");
    }
}

namespace Java.Nio
{
    /// <summary>
    /// A fixed-capacity byte buffer with position and limit, as java.nio has it.
    /// </summary>
    public sealed class ByteBuffer : Java.Lang.Object
    {
        readonly byte[] _array;
        int _position;
        int _limit;

        ByteBuffer(byte[] array)
        {
            _array = array;
            _limit = array.Length;
        }

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array);

        public static ByteBuffer Allocate(int capacity) => new ByteBuffer(new byte[capacity]);

        internal byte[] Array => _array;

        public int Limit() => _limit;

        public int Position() => _position;

        public int Remaining() => _limit - _position;

        public ByteBuffer Clear()
        {
            _position = 0;
            _limit = _array.Length;
            return this;
        }

        public ByteBuffer Put(byte[] src) => Put(src, 0, src.Length);

        public ByteBuffer Put(byte[] src, int offset, int length)
        {
            if (length > Remaining()) throw new BufferOverflowException();
            System.Array.Copy(src, offset, _array, _position, length);
            _position += length;
            return this;
        }
    }

    public class BufferOverflowException : Java.Lang.RuntimeException
    {
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public sealed class File : Java.Lang.Object
    {
        /// <summary>
        /// GetFullPath also resolves "." and ".." segments, which Java's getAbsolutePath leaves in
        /// the path.
        /// </summary>
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }

        public string AbsolutePath { get; }
    }

    /// <summary>
    /// An open file, named by its path in the stand-in.
    /// </summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) { Path = path; }

        internal string Path { get; }
    }
}

namespace Java.Interop
{
    /// <summary>
    /// Nothing of Java.Interop is called; 003 only imports the namespace.
    /// </summary>
    static class JavaInterop
    {
    }
}

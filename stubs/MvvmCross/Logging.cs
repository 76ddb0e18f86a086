// Stand-in for MvvmCross.Logging, MvvmCross.Localization, MvvmCross.Converters and the binding
// namespaces (MvvmCross.Binding, .Binding.BindingContext): the interfaces 002_quadaRaCore implements
// or calls (IMvxLog, IMvxLogProvider, MvxLogLevel, IMvxTextProvider, IMvxValueConverter,
// IMvxBindingContextOwner). Written from those callers.
using System;
using System.Globalization;

namespace MvvmCross.Logging
{
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
        bool IsLogLevelEnabled(MvxLogLevel logLevel);
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor(Type type);
        IMvxLog GetLogFor(string name);
    }

    /// <summary>Hands out the registered IMvxLog; without one, a log that writes to the console.</summary>
    public class MvxLogProvider : IMvxLogProvider
    {
        public IMvxLog GetLogFor(Type type) => GetLogFor(type?.Name);

        public IMvxLog GetLogFor(string name)
        {
            return Mvx.IoCProvider.TryResolve(out IMvxLog log) ? log : new ConsoleLog(name);
        }

        internal static IMvxLog LogFor(Type type)
        {
            return Mvx.IoCProvider.TryResolve(out IMvxLogProvider provider) ? provider.GetLogFor(type) : new ConsoleLog(type?.Name);
        }

        private sealed class ConsoleLog : IMvxLog
        {
            private readonly string _name;

            public ConsoleLog(string name)
            {
                _name = name;
            }

            public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
            {
                if (messageFunc == null)
                    return true;
                var message = messageFunc();
                if (formatParameters != null && formatParameters.Length > 0)
                    message += " [" + string.Join(", ", formatParameters) + "]";
                Console.Error.WriteLine($"[{logLevel}] {_name}: {message}{(exception == null ? "" : Environment.NewLine + exception)}");
                return true;
            }

            public bool IsLogLevelEnabled(MvxLogLevel logLevel) => true;
        }
    }
}

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
        string GetText(string namespaceKey, string typeKey, string name, params object[] formatArgs);

        /// <summary>The text for the key, formatted with the arguments.</summary>
        string Translate(string key, params object[] args);
    }
}

namespace MvvmCross.Converters
{
    /// <summary>The same shape as Xamarin.Forms' IValueConverter, so one class serves both.</summary>
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace MvvmCross.Binding
{
    /// <summary>
    /// The platform setup's binding builder. Pages here bind through Xamarin.Forms' own bindings, so the
    /// builder has nothing to register; platforms may override DoRegistration.
    /// </summary>
    public class MvxBindingBuilder
    {
        public virtual void DoRegistration()
        {
        }
    }
}

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>A view that owns its bindings: the Mvx pages and views, whose binding context is their view model.</summary>
    public interface IMvxBindingContextOwner
    {
        object DataContext { get; set; }
    }
}

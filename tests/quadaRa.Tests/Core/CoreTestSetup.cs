/*
 * Sets up the shared process state that the Core tests rely on. It gives Xamarin.Forms platform
 * services that answer as an Android phone, and it fills the container with a logger, schedulers,
 * a depacketizer and a SIP client factory. The static constructor installs the platform before
 * Logger or Register is first reached, and a test calls Register before it builds the code under
 * test. Tests in the "Core" collection run one after another because the container and the logger
 * are shared. TestLogger keeps log text in memory, TestSchedulers runs UI work on the calling
 * thread, and MemoryStore holds the secure and legacy stores in one dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using quadaRa.Core.Delegates;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Services.Video;
using quadaRa.Core.Utils;
using Xamarin.Forms.Internals;
using Xunit;

namespace quadaRa.Tests.Core
{
    /// <summary>The Core tests share the container, so they run one after the other.</summary>
    [CollectionDefinition("Core")]
    public class CoreCollection
    {
    }

    /// <summary>Registers what the Core resolves from the container, as the platform setup would.</summary>
    internal static class CoreTestSetup
    {
        /// <summary>
        /// There is one instance for the whole run. Register puts this same object in the
        /// container, so Lines gathers text from every test that logs through it.
        /// </summary>
        public static readonly TestLogger Logger = new TestLogger();

        static CoreTestSetup()
        {
            // The settings ask Xamarin.Forms which platform runs them: Android, as on the phone.
            Xamarin.Forms.Device.PlatformServices = System.Reflection.DispatchProxy.Create<IPlatformServices, AndroidPlatform>();
        }

        public static void Register()
        {
            Mvx.IoCProvider.RegisterSingleton<ILogger>(Logger);
            Mvx.IoCProvider.RegisterSingleton<IKnowAllSchedulers>(new TestSchedulers());
            // RegisterType rather than a singleton, so each resolve gives a new H264Depacketizer.
            Mvx.IoCProvider.RegisterType<IH264Depacketizer, H264Depacketizer>();
            // The factory builds a real SipClient from the host, port, user, password and guid it
            // is handed. Registering the delegate as a singleton lets the Core resolve the
            // delegate type itself.
            LoginSipClientFactory factory = (host, port, user, password, guid) => new SipClient(host, port, user, password, guid);
            Mvx.IoCProvider.RegisterSingleton(factory);
        }
    }

    /// <summary>
    /// The Forms platform as Forms.Init sets it on the phone: the platform name, the assemblies, font
    /// sizes, the calling thread as the main thread and empty system styles; every other member is left unset.
    /// </summary>
    public class AndroidPlatform : System.Reflection.DispatchProxy, ISystemResourcesProvider
    {
        /// <summary>
        /// This runs before the first proxy instance is created, so Forms finds an
        /// ISystemResourcesProvider through DependencyService. GetSystemResources then hands back a
        /// new empty dictionary on each call.
        /// </summary>
        static AndroidPlatform() => Xamarin.Forms.DependencyService.Register<ISystemResourcesProvider, AndroidPlatform>();

        public IResourceDictionary GetSystemResources() => new Xamarin.Forms.ResourceDictionary();

        protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
        {
            switch (method.Name)
            {
                case "get_RuntimePlatform": return Xamarin.Forms.Device.Android;
                case "GetAssemblies": return AppDomain.CurrentDomain.GetAssemblies();
                // Every named size, small or large, gives 14.
                case "GetNamedSize": return 14.0;
                // The action runs at once on the calling thread before this returns, so queued UI
                // work is finished by the time the caller continues.
                case "BeginInvokeOnMainThread": ((Action)args[0])(); return null;
            }
            // Any member not in the switch gets the default of its return type. For bool members
            // such as IsInvokeRequired that is false, so the calling thread counts as the main
            // thread; reference types and void get null.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    internal class TestSchedulers : IKnowAllSchedulers
    {
        /// <summary>
        /// CurrentThreadScheduler runs UI work on the thread that schedules it. The other two are
        /// the real Rx schedulers, so work sent there runs on other threads.
        /// </summary>
        public IScheduler UiScheduler => CurrentThreadScheduler.Instance;
        public IScheduler NewThreadScheduler => System.Reactive.Concurrency.NewThreadScheduler.Default;
        public IScheduler TaskPoolScheduler => System.Reactive.Concurrency.TaskPoolScheduler.Default;
    }

    /// <summary>Keeps the log lines in memory.</summary>
    internal class TestLogger : ILogger
    {
        public readonly List<string> Lines = new List<string>();
        public LogLevel MinLogLevel { get; set; }
        public IObservable<LogMessage> OnLog => Observable.Empty<LogMessage>();
        public void Initialize(System.Reflection.Assembly assembly, string assemblyName) { }

        public void Log(string log, LogLevel level = LogLevel.Info, string caller = null, string filePath = null, int line = 0, LogCategory category = LogCategory.Other)
        {
            // Locked because work on the task pool or on new threads may log at the same time as
            // the test.
            lock (Lines) Lines.Add(log);
        }

        public void LogException(Exception ex, string memberName = null, string filePath = null, int line = 0, LogLevel logLevel = LogLevel.Error, LogCategory category = LogCategory.Other)
        {
            Log(ex.ToString());
        }

        public void DebugLog(string log, TimeSpan? toastDisplayTime = null, int padding = 2, string seperator = "#", int seperatorCount = 100, string memberName = null, string filePath = null, int line = 0, LogCategory logCategory = LogCategory.Other)
        {
            Log(log);
        }

        public Task<System.IO.Stream> GetCompressedLogs() => Task.FromResult<System.IO.Stream>(null);
        /// <summary>
        /// The MvvmCross logging overload records nothing and reports success.
        /// </summary>
        public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters) => true;
        public bool IsLogLevelEnabled(MvxLogLevel logLevel) => true;
    }

    /// <summary>The secure storage and the legacy preferences of the phone, in memory.</summary>
    internal class MemoryStore : ISecureStore, ILegacyStore
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        /// <summary>
        /// Both interfaces read the same dictionary, so a value set through one is seen through the
        /// other.
        /// </summary>
        Task<string> ISecureStore.Get(string key) => Task.FromResult(((ILegacyStore)this).Get(key));
        /// <summary>
        /// A null value is stored under its key rather than removing it. It reads back as null, the
        /// same as a missing key.
        /// </summary>
        Task ISecureStore.Set(string key, string value) { Values[key] = value; return Task.CompletedTask; }
        string ILegacyStore.Get(string key) => Values.TryGetValue(key, out var value) ? value : null;
        void ILegacyStore.Set(string key, string value) => Values[key] = value;
    }
}

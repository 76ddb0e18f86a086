using MvvmCross;
using MvvmCross.IoC;

namespace quadaRa.Core
{
    /// <summary>
    /// The app's service container: the MvvmCross IoC provider that the platform setup fills.
    /// </summary>
    public static class ServiceContainer
    {
        public static IMvxIoCProvider Container => Mvx.IoCProvider;
    }

    /// <summary>
    /// Registers the container setup before the app's XAML loads, so that the views can resolve the
    /// container itself.
    /// </summary>
    public static class IOCContainer
    {
        public static void RegisterSetup(IMvxIoCProvider container)
        {
            if (!container.CanResolve<IMvxIoCProvider>())
            {
                container.RegisterSingleton(container);
            }
        }
    }
}

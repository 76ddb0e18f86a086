using MvvmCross;

namespace quadaRa.Core.Utils
{
    public static class MvxUtils
    {
        /// <summary>
        /// The registered instance, or null while nothing is registered (before the setup ran).
        /// </summary>
        public static T ResolveOrDefault<T>() where T : class
        {
            return Mvx.IoCProvider.TryResolve<T>(out var instance) ? instance : null;
        }
    }
}

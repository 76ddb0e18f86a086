// Stand-in for Microsoft.AppCenter.AppCenter: starts the services it is given (here Crashes).
using System;
using System.Linq;
using System.Reflection;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static bool Configured { get; private set; }

        /// <summary>
        /// Starts each service type: a static class with an internal Start().
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            foreach (var service in services ?? new Type[0])
                service.GetMethods(BindingFlags.NonPublic | BindingFlags.Static).FirstOrDefault(m => m.Name == "Start" && m.GetParameters().Length == 0)?.Invoke(null, null);
        }
    }
}

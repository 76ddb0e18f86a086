/*
 * Each property resolves IKnowAllSchedulers from the MvvmCross IoC container on every access, so
 * it must be registered before first use.
 */
using System.Reactive.Concurrency;
using MvvmCross;

namespace quadaRa.Core.Utils
{
    public static class Schedulers
    {
        public static IScheduler Ui => Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().UiScheduler;
        public static IScheduler NewThread => Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().NewThreadScheduler;
        public static IScheduler TaskPool => Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler;
    }
}

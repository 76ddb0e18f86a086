/*
 * Reports app lifecycle state through an async query, the last cached value, and a stream of
 * changes.
 */
using System;
using System.Threading.Tasks;
using quadaRa.Core.Common;

namespace quadaRa.Core.Services
{
    public interface IApplicationStateService
    {
        Task<ApplicationState> GetCurrentApplicationState();
        ApplicationState LastKnownState { get; }
        IObservable<ApplicationState> OnApplicationStateChanged { get; }
    }
}

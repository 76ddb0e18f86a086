using System;

namespace quadaRa.Core.Services.Api
{
    /// <summary>
    /// Each getter emits again when the selected account changes, and it emits null when no account
    /// fits.
    /// </summary>
    public interface IAccountSelector
    {
        /// <summary>
        /// Gets an observable for DoorCall accounts depending on the selected settings
        /// Could get updated if the selected DoorCall account is removed
        /// </summary>
        IObservable<IAccount?> GetDoorCallAccount();
        /// <summary>
        /// Gets an observable for PostBox accounts depending on the selected settings
        /// Could get updated if the selected PostBox account is removed
        /// </summary>
        IObservable<IAccount?> GetPaketBoxAccount();
        /// <summary>
        /// Gets an observable for SmartHome accounts depending on the selected settings
        /// Could get updated if the selected SmartHome account is removed
        /// </summary>
        IObservable<IAccount?> GetSmartHomeAccount();

    }
}

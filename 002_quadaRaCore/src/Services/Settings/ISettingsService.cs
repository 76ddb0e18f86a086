/*
 * Declares the settings store: loading, saving with or without raising change events, undo, and
 * the CurrentSettings object. Changes and OnChanged report what changed as a mask. Get and Put
 * store any type through string converters that the caller supplies.
 */
using quadaRa.Core.Models.Settings;
using System;
using System.Threading.Tasks;

namespace quadaRa.Core.Services.Settings
{
    public interface ISettingsService
    {
        Task Save();
        Task SaveWithoutTriggerChange();
        Task Load();
        void Undo();
        SettingsChanged Changes { get; }
        IObservable<SettingsChanged> OnChanged { get; }
        void TriggerChanged(SettingsChanged changesMask);

        Task<T?> Get<T>(string key, Func<string, T?> deserialize);
        Task Put<T>(string key, T value, Func<T, string?> serialize);
        quadaRa.Core.Models.Settings.Settings CurrentSettings { get; }
    }
}

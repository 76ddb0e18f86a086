/*
 * Compares a settings object with another, returning SettingsChanged flags for the differences.
 */
namespace quadaRa.Core.Models.Settings
{
    public interface IComaprableSettings<T>
    {
        SettingsChanged Compare(T other);
    }
}

/*
 * Declares creating a smart home view item from a single component.
 */
using quadaRa.Core.ViewModels.Items.SmartHome;

namespace quadaRa.Core.Services.SmartHome.Factories
{
    public interface ISmartHomeItemFactory
    {
        ISmartHomeBaseItem Create(IComponent component);
    }
}
